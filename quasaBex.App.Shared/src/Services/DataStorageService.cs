/*
 * Stores strings in MAUI Preferences after encrypting them with the injected encryption service,
 * and decrypts them on read.
 */
using Microsoft.Maui.Storage;

namespace quasaBex.App.Shared.Services
{
    public class DataStorageService : IDataStorageService
    {
        private readonly IEncryptionService _encryptionService;

        public DataStorageService(IEncryptionService encryptionService)
        {
            _encryptionService = encryptionService;
        }

        public void SetData(string key, string plainText)
        {
            var encryptedText = _encryptionService.Encrypt(plainText);

            Preferences.Set(key, encryptedText);
        }

        public string GetData(string key)
        {
            // A missing or empty entry yields an empty string, while an entry that fails to
            // decrypt yields the text Err after logging to the console, so callers can tell the
            // two apart.
            var encryptedText = Preferences.Get(key, "");
            if (string.IsNullOrEmpty(encryptedText))
            {
                return "";
            }

            try
            {
                return _encryptionService.Decrypt(encryptedText);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in DataStorageService GetData " + ex.Message);
                return "Err";
            }
        }
    }
}
