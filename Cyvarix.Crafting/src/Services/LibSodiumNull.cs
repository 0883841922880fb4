/*
 * Implements ILibSodium for platforms with no native library: IsImplemented is false and every
 * operation throws NotImplementedException. The secretbox extension methods check IsImplemented
 * first and return false, so they never reach these throws.
 */
using System;

using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.Services
{
    public class LibSodiumNull : ILibSodium
    {
        bool ILibSodium.IsImplemented => false;

        int ILibSodium.crypto_secretbox_easy(byte[] c, byte[] m, ulong mlen, byte[] n, byte[] k)
        {
            throw new NotImplementedException("ILibSodium is not available on this platform.");
        }

        int ILibSodium.crypto_secretbox_open_easy(byte[] m, byte[] c, ulong clen, byte[] n, byte[] k)
        {
            throw new NotImplementedException("ILibSodium is not available on this platform.");
        }

        byte[] ILibSodium.GetRandomBytes(int number)
        {
            throw new NotImplementedException("ILibSodium is not available on this platform.");
        }
    }
}
