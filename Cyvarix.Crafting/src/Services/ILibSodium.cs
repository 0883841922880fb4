/*
 * Wraps libsodium random bytes and secretbox encryption. IsImplemented tells whether the current
 * platform supplies them.
 */
namespace Cyvarix.Crafting.Services;

public interface ILibSodium
{
    bool IsImplemented {get;}
    byte[] GetRandomBytes(int number);

    /// <summary>
    /// Follows the libsodium secretbox convention: it returns 0 on success and -1 on failure.
    /// </summary>
    int crypto_secretbox_easy(byte[] c, byte[] m, ulong mlen, byte[] n, byte[] k);
    int crypto_secretbox_open_easy(byte[] m, byte[] c, ulong clen, byte[] n, byte[] k);
}
