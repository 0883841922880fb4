/*
 * Fixed libsodium secretbox sizes in bytes: the key, the nonce and the authentication tag added to
 * each ciphertext.
 */
namespace Cyvarix.Crafting.Services
{
    public class LibSodiumConfig_1_0_17
    {
        public static int crypto_secretbox_KEYBYTES { get => 32; }
        public static int crypto_secretbox_NONCEBYTES { get => 24; }

        public static int crypto_secretbox_MACBYTES { get => 16; }
    }
}
