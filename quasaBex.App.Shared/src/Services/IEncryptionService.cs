/*
 * Declares string encryption and decryption, each taking and returning text.
 */
namespace quasaBex.App.Shared.Services
{
    public interface IEncryptionService
    {
        string Encrypt(string plainText);

        string Decrypt(string cipherText);
    }
}
