/*
 * Wraps the native libsodium library through P/Invoke for secret-key box encryption, opening and
 * random bytes. The constructor calls sodium_init and records success in ok. Each instance method
 * returns -1, or null for random bytes, when initialisation failed or the library could not be
 * loaded, so callers can check IsImplemented first.
 */
using System.Runtime.InteropServices;

namespace Cyvarix.Crafting.Services
{
    public class LibSodiumService : ILibSodium
    {
        bool ok = false;

        const string LIB = "libsodium";
        const CallingConvention Cdecl = CallingConvention.Cdecl;

        [DllImport(LIB, EntryPoint = "sodium_init", CallingConvention = Cdecl)]
        public static extern int sodium_init();


        [DllImport(LIB, EntryPoint = "crypto_secretbox_easy", CallingConvention = Cdecl)]
        public static extern int _c_crypto_secretbox_easy(byte[] c, byte[] m, ulong mlen, byte[] n, byte[] k);

        [DllImport(LIB, EntryPoint = "crypto_secretbox_open_easy", CallingConvention = Cdecl)]
        public static extern int _c_crypto_secretbox_open_easy(byte[] m, byte[] c, ulong clen, byte[] n, byte[] k);



        [DllImport(LIB, EntryPoint = "randombytes", CallingConvention = Cdecl)]
        static extern void randombytes(byte[] buf, ulong buf_len);


        public LibSodiumService()
        {
            try
            {
                // sodium_init returns 0 on first success and 1 if already initialised, so only -1
                // counts as failure; a missing native library throws here and is caught.
                ok = (sodium_init() != -1);
            }
            catch
            {
                ok = false;
            }
        }

        bool ILibSodium.IsImplemented => ok;

        public int crypto_secretbox_easy(byte[] c, byte[] m, ulong mlen, byte[] n, byte[] k)
        {
            if (!ok)
                return (-1);


            var result = _c_crypto_secretbox_easy(c, m, mlen, n, k);

            return result;
        }


        public int crypto_secretbox_open_easy(byte[] m, byte[] c, ulong clen, byte[] n, byte[] k)
        {
            if (!ok)
                return (-1);

            var reult = _c_crypto_secretbox_open_easy(m, c, clen, n, k);

            return reult;

        }

        byte[] ILibSodium.GetRandomBytes(int number)
        {
            if (!ok)
                return null;


            // A negative number throws when the array is allocated.
            var _buf = new byte[number];

            randombytes(_buf, (ulong)number);

            return _buf;
        }
    }
}
