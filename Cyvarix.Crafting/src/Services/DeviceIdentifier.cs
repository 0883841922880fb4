/*
 * Returns a stable identifier for this device, stored under the key "DeviceIdentifier". On iOS and
 * Mac Catalyst it is read and written through DataStorageService, and on other platforms through
 * ISecureStorage. The first call creates a new GUID and saves it, and later calls return the saved
 * value.
 */
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.Services
{
    public class DeviceIdentifier : IDeviceIdentifier
    {
        private readonly ISecureStorage _secureStorage;
        private readonly DataStorageService _dataStorageService;
        public DeviceIdentifier(ISecureStorage secureStorage, DataStorageService dataStorageService)
        {
            _secureStorage = secureStorage;
            _dataStorageService = dataStorageService;
        }

        public async Task<string> GetIdentifierAsync()
        {
            var id = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.iOS) ? _dataStorageService.GetData("DeviceIdentifier") : await _secureStorage.GetAsync("DeviceIdentifier");
            // A stored empty string counts as missing, so it is replaced with a fresh GUID that is
            // written back to the same store the read used.
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
                if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                {
                    _dataStorageService.SetData("DeviceIdentifier", id);
                }
                else
                {
                    await _secureStorage.SetAsync("DeviceIdentifier", id);
                }
            }

            return id;
        }
    }
}
