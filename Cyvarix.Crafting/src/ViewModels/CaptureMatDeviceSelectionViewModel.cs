/*
 * View model for a popup that finds online Android or iOS machines able to take a design-placement
 * image-capture request, lets the user pick one, and sends that request. LoadDevicesCommand
 * fetches machines from IApi, filters them into ActiveDevicelist and sets DeviceLoaded, which
 * drives the captions. Selecting a device flags it and enables OK. ChooseDeviceCommand gets or
 * creates a stored receiver uuid, sends the request through the placement API and, when a status
 * comes back, switches to a request-sent state. Close, or OK in that state, navigates back with
 * DeviceRequested mapped to an empty string.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Cyvarix.Crafting.ViewModels
{
    public class CaptureMatDeviceSelectionViewModel : BindableBaseEx, INavigationParameterReceiver
    {
        /// <summary>
        /// These are expression-bodied, so each read of a command property builds a new command
        /// object.
        /// </summary>
        public ICommand ClosePopupCommand => new Command(OnClosePopup);
        public ICommand ChooseDeviceCommand => new Command(OnChooseDevice);

        public IAsyncRelayCommand LoadDevicesCommand => new AsyncRelayCommand(OnLoadDevices);

        /// <summary>
        /// Used as the key of the parameter dictionary passed to GoBackAsync when the popup closes.
        /// </summary>
        public static readonly string DeviceRequested = "DeviceRequested";
        public static readonly string ForStatusUpdate = "ForStatusUpdate";

        private readonly ICraftingDesignPlacementAPI _craftingDesignPlacementAPI;

        private readonly IApi _api;

        private readonly II18n _i18n;
        private ISecureStorage _secureStorage;
        private DataStorageService _dataStorageService;

        private bool _showRequestStatus;

        public bool ShowRequestStatus
        {
            get { return _showRequestStatus; }
            set
            {
                SetProperty(ref _showRequestStatus, value);
                OnPropertyChanged(nameof(ShowRequestStatus));

                // Runs on every assignment, even an unchanged one: true shows the request-sent
                // captions, false falls back to the no-devices captions.
                updateCaptions(false);
            }
        }

        private ObservableCollection<MachineDescription> _activeDevicelist;

        public ObservableCollection<MachineDescription> ActiveDevicelist
        {
            get { return _activeDevicelist; }
            set
            {
                _activeDevicelist = value;
                OnPropertyChanged(nameof(ActiveDevicelist));
            }
        }

        MachineDescription _selectedDevice;

        public MachineDescription SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            // Clears IsSelected on the previous item before flagging the new one, so only one item
            // is marked through this property. OK is enabled on a non-null selection but not
            // disabled when null is assigned.
            set
            {
                if (_selectedDevice != null)
                {
                    _selectedDevice.IsSelected = false;
                }

                _selectedDevice = value;
                if (_selectedDevice != null)
                {
                    _selectedDevice.IsSelected = true;
                    OkButtonEnabled = true;
                }

                OnPropertyChanged("SelectedDevice");
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if (_isRefreshing != value)
                {
                    _isRefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                    // OkButtonEnabled is also re-announced so bindings that combine it with the
                    // refresh state re-read it.
                    OnPropertyChanged(nameof(IsPageEnabled)); // update IsPageEnabled when IsRefreshing changes
                    OnPropertyChanged(nameof(OkButtonEnabled));
                }
            }
        }

        public bool IsPageEnabled => !IsRefreshing;

        private bool _okButtonEnabled;

        public bool OkButtonEnabled
        {
            get { return _okButtonEnabled; }
            set
            {
                if (_okButtonEnabled != value)
                {
                    _okButtonEnabled = value;
                    OnPropertyChanged(nameof(OkButtonEnabled));
                }
            }
        }

        /// <summary>
        /// Starts true so that the constructor's assignment of false counts as a change and runs
        /// the caption update.
        /// </summary>
        private bool _deviceLoaded = true;

        public bool DeviceLoaded
        {
            get { return _deviceLoaded; }
            set
            {
                if (_deviceLoaded != value)
                {
                    _deviceLoaded = value;
                    OnPropertyChanged(nameof(DeviceLoaded));
                    // Passes the new value, so true gives the select-device captions and false
                    // gives the request-sent or no-devices pair.
                    updateCaptions(DeviceLoaded);
                }
            }
        }

        private string _caption1 = "Please select a device with a camera and the Cyvarix App open";

        public string Caption1
        {
            get { return _caption1; }
            set
            {
                if (_caption1 != value)
                {
                    _caption1 = value;
                    OnPropertyChanged(nameof(Caption1));
                }
            }
        }

        private string _caption2 = "Detected devices";

        public string Caption2
        {
            get { return _caption2; }
            set
            {
                if (_caption2 != value)
                {
                    _caption2 = value;
                    OnPropertyChanged(nameof(Caption2));
                }
            }
        }


        public CaptureMatDeviceSelectionViewModel(INavigationService navigation,
                                                  IPreferences preferences,
                                                  II18n i18n,
                                                  ICraftingDesignPlacementAPI craftingDesignPlacementAPI,
                                                  IApi api,
                                                  ISecureStorage secureStorage,
                                                  DataStorageService dataStorageService
            ) : base(navigation)
        {

            _craftingDesignPlacementAPI = craftingDesignPlacementAPI;
            _api = api;
            _i18n = i18n;
            _secureStorage = secureStorage;
            _dataStorageService = dataStorageService;

            Caption1 = _i18n.GetString2(LanguageKeys.crafting_detected_devices, "Detected devices");
            Caption2 = _i18n.GetString2(LanguageKeys.crafting_select_camera_device_text, "Select a device");

            // Because the field starts true, this runs updateCaptions(false), which replaces the
            // two captions just assigned with the no-devices pair.
            DeviceLoaded = false;


        }
        public void Initialize()
        {
            // Starts the placement API's initialization without awaiting it, so the caller
            // continues before it finishes.
            _ = _craftingDesignPlacementAPI.InitializeAsync();
        }
        void OnClosePopup()
        {
            // Repeated taps in quick succession are ignored.
            if (ClickHandler.Instance.IsDoubleClick())
                return;

            _ = _navigation.GoBackAsync(new Dictionary<string, object> { { DeviceRequested, "" } });
        }

        async void OnChooseDevice()
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;

            // Once a request has been sent, the OK button only closes the popup.
            if (ShowRequestStatus)
            {
                _ = _navigation.GoBackAsync(new Dictionary<string, object> { { DeviceRequested, "" } });
                return;
            }

            if (SelectedDevice != null)
            {
                string uuid;

                // Apple platforms read the receiver uuid from DataStorageService and the others
                // from secure storage. Both use the same key and create and save a new Guid when
                // none is stored, so later requests reuse the same id.
                if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                {
                    uuid = await GetMeUuid1(_dataStorageService);
                }
                else
                {
                    uuid = await GetMeUuid(_secureStorage);
                }

                if (!string.IsNullOrEmpty(uuid))
                {
                    // A non-null status is treated as success: the list is emptied in place and
                    // ShowRequestStatus switches the captions to the request-sent pair.
                    var status = await _craftingDesignPlacementAPI.SendImageCaptureRequestAsync(SelectedDevice.clientId, uuid);

                    if (status != null)
                    {
                        ActiveDevicelist.Clear();

                        ShowRequestStatus = true;
                    }
                } else
                {
                    // With no uuid nothing is sent and the view state is left as it was.
                    Console.WriteLine("Uuid missing: unable to complete device request for capture");
                }

            }
        }

        async Task OnLoadDevices()
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;

            // Setting IsRefreshing also makes IsPageEnabled false, disabling the page until
            // loading ends.
            IsRefreshing = true;
            OkButtonEnabled = false;

            var devices = await _api.GetMachinesAsync();

            if (devices != null && devices.Any())
            {

                // A machine is kept only if productId is non-empty and contains "android" or "ios"
                // ignoring case, online equals "true", and its accepted messages include the
                // capture-request id. For example, productId "Android-Phone" with online "true"
                // and that message is kept; the same machine with online "false" is dropped.
                var activeDevicelist = devices.Where(d =>
                {

                    if (!string.IsNullOrEmpty(d.productId))
                    {

                        if (d.productId.Contains("android", StringComparison.OrdinalIgnoreCase) || d.productId.Contains("ios", StringComparison.OrdinalIgnoreCase))
                        {

                            if (d.online?.Equals("true") ?? false)
                            {
                                return d.AcceptedMessages?.Any(m => m.Id == "crafting-design-placement-image-capture-request") == true;
                            }
                        }
                    }

                    return false;

                }).ToList();


                // Replacing the collection rather than editing it raises the ActiveDevicelist
                // change notification for the view.
                ActiveDevicelist = new ObservableCollection<MachineDescription>(activeDevicelist);

                // DeviceLoaded only updates the captions when its value actually changes.
                if (ActiveDevicelist?.Any() == true)
                {
                    DeviceLoaded = true;
                }
                else
                {
                    DeviceLoaded = false;
                }

                // OK stays disabled after a reload until the user selects a device.
                OkButtonEnabled = false;
                IsRefreshing = false;

                Console.WriteLine($"***** OnLoadDevices executed : Devices {ActiveDevicelist.Count()} ******");


            }
            else
            {
                // A null or empty result also clears the selection, so OK cannot act on a device
                // that is no longer listed.
                ActiveDevicelist = new ObservableCollection<MachineDescription>();
                SelectedDevice = null;
                OkButtonEnabled = false;
                DeviceLoaded = false;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Picks one of three caption pairs: select-device when devices are loaded, request-sent
        /// when a request went out, otherwise the no-devices prompt to refresh.
        /// </summary>
        void updateCaptions(bool stat)
        {
            if (stat)
            {
                Caption1 = _i18n.GetString2(LanguageKeys.crafting_select_camera_device_text, "Select a device");
                Caption2 = _i18n.GetString2(LanguageKeys.crafting_detected_devices, "Detected devices");
            }
            else
            {
                if (ShowRequestStatus)
                {
                    Caption1 = _i18n.GetString2(LanguageKeys.crafting_capture_request_sent_text_first, "Request sent");
                    Caption2 = _i18n.GetString2(LanguageKeys.crafting_capture_request_sent_text_second, "Request sent");
                }
                else
                {
                    Caption1 = _i18n.GetString2(LanguageKeys.crafting_cant_find_device_text, "Cant find devices. please refresh");
                    Caption2 = _i18n.GetString2(LanguageKeys.crafting_no_detected_devices, "No Detected devices");
                }
            }
        }

        async Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
        {

            // Only a null parameter dictionary is handled, by logging it; passed values are not
            // read.
            if (parameters == null)
            {
                Console.WriteLine("Parameters are null.");
                return;
            }

        }

        private string QuasaBexMessageReceiverUuid
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the stored receiver uuid, or creates a new Guid string, saves it under the same
        /// key and returns it, so the id stays the same across calls.
        /// </summary>
        private async Task<string> GetMeUuid(ISecureStorage storage)
        {
            var uuid = await storage.GetAsync("QuasaBexMessageReceiverUuid");
            if (!string.IsNullOrEmpty(uuid))
            {
                return uuid;
            }

            uuid = Guid.NewGuid().ToString();
            await storage.SetAsync("QuasaBexMessageReceiverUuid", uuid);
            return uuid;
        }
        /// <summary>
        /// DataStorageService is read and written synchronously; the result is wrapped in a
        /// completed task so both platform branches in OnChooseDevice can be awaited the same way.
        /// </summary>
        private Task<string> GetMeUuid1(DataStorageService storage)
        {
            var uuid = storage.GetData("QuasaBexMessageReceiverUuid");
            if (!string.IsNullOrEmpty(uuid))
            {
                return Task.FromResult(uuid);
            }

            uuid = Guid.NewGuid().ToString();
            storage.SetData("QuasaBexMessageReceiverUuid", uuid);
            return Task.FromResult(uuid);
        }

    }
}
