using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.Services
{
    public static class LibSodiumExtensions
    {
        /// <summary>
        /// Returns false with a null buffer when libsodium is unavailable (result 0) or when
        /// verification fails (nonzero result).
        /// </summary>
        public static bool CryptoSecretboxDecrypt(this ILibSodium libSodium,
            out (byte[]? outDecryptedBytes, int result) result, byte[] encryptedBytes, byte[] nonce, byte[] key)
        {
            if (!libSodium.IsImplemented)
            {
                result = (null, 0);
                return false;
            }
            // https://doc.libsodium.org/secret-key_cryptography/secretbox#combined-interface
            byte[] decryptedBytes = new byte[encryptedBytes.Length - LibSodiumConfig_1_0_17.crypto_secretbox_MACBYTES];
            int result2 = libSodium.crypto_secretbox_open_easy(decryptedBytes,
                encryptedBytes,
                (ulong)encryptedBytes.Length, // clen message length including MACBYTES
                nonce, key);
            if (result2 == 0)
            {
                result = (decryptedBytes, result2);
                return true;
            }
            else
            {
                result = (null, result2);
                /*
                Result is 0 if successful, -1 on failure.
                This function can fail for three reasons:
                •   The underlying library couldn't be initialized.
                •   The ciphertext is forged / corrupted.
                •   The key is wrong.
                Note: Verification and decryption are combined in a single function for a reason; applications should never release unverified plaintext.
                 */
                return false;
            }
        }

        /// <summary>
        /// Returns the ciphertext together with the nonce used, since decryption needs that same
        /// nonce.
        /// </summary>
        public static bool CryptoSecretboxEncrypt(this ILibSodium libSodium,
            out (byte[]? encryptedBytes, byte[]? nonce, int result) result, byte[] message, byte[] nonce, byte[] key)
        {
            if (!libSodium.IsImplemented)
            {
                result = (null, null, 0);
                return false;
            }
            // https://doc.libsodium.org/secret-key_cryptography/secretbox#combined-interface
            byte[] encryptedBytes = new byte[message.Length + LibSodiumConfig_1_0_17.crypto_secretbox_MACBYTES];
            int result2 = libSodium.crypto_secretbox_easy(
                encryptedBytes,
                message, (ulong)message.Length, nonce, key);
            if (result2 == 0)
            {
                result = (encryptedBytes, nonce, result2);
                return true;
            }
            else
            {
                result = (null, null, result2);
                /*
                Result is 0 if successful, -1 on failure.
                 */
                return false;
            }
        }
    }
}
