/*
 * Exposes libsodium's secret-box encryption and random bytes through ILibSodium by calling the C
 * library linked into the app. The constructor initializes the library, and IsImplemented reports
 * whether that succeeded.
 */
using System.Runtime.InteropServices;
using EmbroideryApp.Services;

namespace EmbroideryApp.macOs.Services
{
    internal class LibSodiumMac : ILibSodium
    {
        bool ok;

        public LibSodiumMac()
        {
            // sodium_init returns -1 on failure, and 0 or 1 once the library is ready.
            ok = (sodium_init() != -1);
        }

        bool ILibSodium.IsImplemented => ok;

        /// <summary>
        /// "__Internal" binds the imports to symbols linked into the app's own binary rather than
        /// to a separate library file.
        /// </summary>
        private const string LIB = "__Internal";
        private const CallingConvention Cdecl = CallingConvention.Cdecl;
        [DllImport(LIB, EntryPoint = "sodium_init", CallingConvention = Cdecl, CharSet = CharSet.Ansi)]
        public static extern int sodium_init();

        [DllImport(LIB, EntryPoint = "crypto_secretbox_easy", CallingConvention = Cdecl, CharSet = CharSet.Ansi)]
        public static extern int _c_crypto_secretbox_easy(byte[] c, byte[] m, ulong mlen, byte[] n, byte[] k);

        [DllImport(LIB, EntryPoint = "crypto_secretbox_open_easy", CallingConvention = Cdecl, CharSet = CharSet.Ansi)]
        public static extern int _c_crypto_secretbox_open_easy(byte[] m, byte[] c, ulong clen, byte[] n, byte[] k);

        public int crypto_secretbox_easy(byte[] c, byte[] m, ulong mlen, byte[] n, byte[] k)
        {
            return _c_crypto_secretbox_easy(c, m, mlen, n, k);
        }

        public int crypto_secretbox_open_easy(byte[] m, byte[] c, ulong clen, byte[] n, byte[] k)
        {
            return _c_crypto_secretbox_open_easy(m, c, clen, n, k);
        }

        [DllImport(LIB, EntryPoint = "randombytes", CallingConvention = Cdecl, CharSet = CharSet.Ansi)]
        private static extern void randombytes(byte[] buf, ulong buf_len);

        byte[] ILibSodium.GetRandomBytes(int number)
        {
            var tempBytes = new byte[number];
            // A negative count throws when the array is created, and zero gives an empty array.
            randombytes(tempBytes, (ulong) number);
            return tempBytes;
        }
    }
}
