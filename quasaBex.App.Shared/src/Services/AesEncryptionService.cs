/*
 * Turns strings into Base64 AES ciphertext and back, gzips strings to bytes and back, and checks
 * whether a string is decodable Base64. Encrypt and Decrypt derive the key from the same constant
 * and the IV from its first 16 bytes, so text from Encrypt decrypts only while that constant is
 * unchanged. The compression pair catch every exception and return a one-byte array or null
 * instead of throwing.
 */
using System.Security.Cryptography;
using System.Text;
using System.IO.Compression;

namespace quasaBex.App.Shared.Services
{
    public class AesEncryptionService : IEncryptionService
    {
        private const string EncryptionKey = "PLACEHOLDER_ENCRYPTION_KEY_32BYT";

        public string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                // Aes accepts only 16, 24 or 32 byte keys, so the constant's UTF-8 length sets the
                // key size, and any other length makes this assignment throw.
                aes.Key = Encoding.UTF8.GetBytes(EncryptionKey);
                aes.IV = aes.Key.Take(16).ToArray(); // Use the first 16 bytes of the key as the IV

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                byte[] encryptedBytes;
                using (var ms = new MemoryStream())
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter writer = new StreamWriter(cs))
                    {
                        writer.Write(plainText);
                    }
                    // The writer is disposed first so the CryptoStream writes its final padded
                    // block before ms is read.
                    encryptedBytes = ms.ToArray();
                }

                return Convert.ToBase64String(encryptedBytes);
            }
        }

        public string Decrypt(string cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(EncryptionKey);
                aes.IV = aes.Key.Take(16).ToArray(); // Use the first 16 bytes of the key as the IV

                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                // Invalid Base64 throws FormatException here, and damaged ciphertext can make the
                // read throw; this method catches neither.
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                string plainText;

                using (var ms = new MemoryStream(cipherBytes))
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(cs))
                {
                    plainText = reader.ReadToEnd();
                }

                return plainText;
            }
        }

        public byte[] Compress(string data)
        {
            try
            {
                byte[] byteData = Encoding.UTF8.GetBytes(data);

                using var compressedStream = new MemoryStream();

                using (var gzipStream = new GZipStream(compressedStream, CompressionMode.Compress))
                {
                    gzipStream.Write(byteData, 0, byteData.Length);
                }

                return compressedStream.ToArray();
            }
            catch (Exception ex)
            {
                // A failure yields a one-byte array holding zero rather than an exception.
                return new byte[1];
            }
        }

        public string Decompress(byte[] compressedData)
        {
            try
            {
                using (var input = new MemoryStream(compressedData))
                using (var output = new MemoryStream())
                {
                    using (var decompressionStream = new GZipStream(input, CompressionMode.Decompress))
                    {
                        decompressionStream.CopyTo(output);
                    }
                    // Invalid gzip data makes the copy throw, and the method then returns null.
                    return Encoding.UTF8.GetString(output.ToArray());
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public bool IsBase64String(string base64)
        {
            // Base64 text comes in 4-character groups, so QQ== passes this check and QQ= does not;
            // null or empty input is false.
            if (string.IsNullOrEmpty(base64) || base64.Length % 4 != 0)
                return false;

            var pattern = @"^[a-zA-Z0-9\+/]*={0,3}$";
            if (!System.Text.RegularExpressions.Regex.IsMatch(base64, pattern))
                return false;

            // The pattern allows padding the decoder rejects, such as A===, so the actual decode
            // makes the final decision.
            try
            {
                Convert.FromBase64String(base64);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
