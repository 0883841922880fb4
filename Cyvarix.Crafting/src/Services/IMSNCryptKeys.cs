/*
 * Gets the encryption key, or a decryption key by its id, and can store a fetched key.
 */
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public interface IMsnCryptKeys
{
    Task<CryptKeyResult> GetOrRetrieveEncryptKey(bool shouldStoreKeyIfGot = true);
    Task<CryptKeyResult> GetOrRetrieveDecryptKey(string keyId, bool shouldStoreKeyIfGot = true);
}
