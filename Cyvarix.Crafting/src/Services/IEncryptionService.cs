/*
 * Turns plain text into cipher text and back again, both as strings.
 */
namespace Cyvarix.Crafting.Services;
public interface IEncryptionService
{
    string Encrypt(string plainText);
    string Decrypt(string cipherText);
}
