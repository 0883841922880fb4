/*
 * Builds a 32-byte value B from random per-index exponents, derives a key s from a received
 * 32-byte array A, then adds s to a string byte by byte. GenerateAppSecret_b draws exponents b in
 * 1..4. GenerateAPPtoMachine_B computes B[i] = TAB_g[i]^b mod TAB_p[i]. ObtainAfromMachineReply
 * splits a reply into text up to ';' and A. CalculateCommonEncryptKey_s computes s[i] = A[i]^b mod
 * TAB_p[i]. The same exponent array must feed both power steps.
 */
using System.Security.Cryptography;

namespace NetworkConnection
{
    public class SetWiFiEncrypted
    {
        /// <summary>
        /// Moduli per index: each B[i] and s[i] ends below TAB_p[i], at most 254, so the later 0xFF
        /// mask leaves it unchanged.
        /// </summary>
        static byte[] TAB_p = new byte[]{120, 240, 255, 103, 120, 61, 106, 97, 85, 181, 160, 28, 57, 155, 189, 241,
            255, 244, 231, 123, 144, 158, 169, 130, 220, 77, 95, 205, 249, 199, 234, 212};
        static byte[] TAB_g = new byte[]{255, 254, 253, 252, 255, 105, 167, 187, 145, 151, 160, 45, 25, 13, 254, 247,
            154, 86, 66, 240, 215, 207, 197, 228, 144, 111, 102, 141, 74, 254, 244, 237};
        public const int PASS_LEN = 32;
        //array of 32 random numbers between 1 and 4
        public static byte[] GenerateAppSecret_b()
        {
            // The literal only fixes the length at 32; the loop overwrites every entry.
            byte[] TAB_b = { 4, 2, 3, 4, 1, 2, 4, 4, 1, 1, 3, 4, 4, 1, 3, 4, 1, 4, 3, 4, 3, 3, 3, 4, 2, 2, 3, 4, 2, 2, 4, 4 };

            for(int i = 0; i < TAB_b.Length; i++)
            {
                TAB_b[i] = (byte)RandomNumberGenerator.GetInt32(1, 5); //random number between 1 and 5, 5 not included
            }
            return TAB_b;
        }
        public static byte[] GenerateAPPtoMachine_B(ref byte[] TAB_b)
        {
            byte[] B = new byte[PASS_LEN];
            for (int i = 0; i < PASS_LEN; i++)
            {
                uint C_ui = TAB_g[i];
                uint B_ui = 0;
                // Multiplies b-1 more times to get g^b, and 255^4 = 4,228,250,625 still fits in
                // uint. Example: i = 0, b = 2 gives 255*255 = 65025, and 65025 mod 120 = 105.
                for (int j = 0; j < TAB_b[i] - 1; j++)
                {
                    C_ui *= TAB_g[i];
                }
                C_ui %= TAB_p[i];
                B_ui = C_ui;
                B[i] = (byte)(B_ui & 0xFF);
            }
            return B;
        }
        /// <summary>
        /// A null or empty reply gives ("", null), and A stays null unless exactly 32 bytes follow
        /// the first ';'.
        /// </summary>
        public static (string, byte[]) ObtainAfromMachineReply(ref byte[] machineReply)
        {
            string SSIDPasswordIp = "";
            byte[] A;
            A = null;
            if ((machineReply != null) && (machineReply.Length > 0))
            {
                int indexOfSemicolon = -1;
                // With no ';' the index ends at the last byte, so ARLen is 0. Example: "ab;" plus
                // 32 bytes puts ';' at 2, giving ARLen = 35 - 2 - 1 = 32.
                foreach (byte myByte in machineReply)
                {
                    indexOfSemicolon++;
                    if (myByte == ';') break;
                }
                //copy string SSIDPasswordIp, including the semicolon
                for (int i = 0; i <= indexOfSemicolon; i++)
                {
                    SSIDPasswordIp += (char)machineReply[i];
                }
                //copy byte array A, exclude the semicolon
                int ARLen = machineReply.Length - indexOfSemicolon - 1;
                if (ARLen == PASS_LEN)
                {
                    A = new byte[PASS_LEN];
                    for (int i = 0; i < PASS_LEN; i++)
                    {
                        A[i] = machineReply[i + indexOfSemicolon + 1];
                    }
                }
            }
            return (SSIDPasswordIp, A);
        }
        public static byte[] CalculateCommonEncryptKey_s(ref byte[] A, ref byte[] TAB_b)
        {
            byte[] s = new byte[PASS_LEN];

            for (int i = 0; i < PASS_LEN; i++)
            {
                uint B_ui = A[i];
                uint A_ui = B_ui;

                if (TAB_b[i] == 0)
                {
                    if (A[i] != 0) A_ui = 1;
                }
                else
                {
                    for (int j = 0; j < TAB_b[i] - 1; j++)
                    {
                        B_ui *= A_ui;
                    }
                }
                B_ui %= TAB_p[i];
                s[i] = (byte)(B_ui & 0xFF);
            }
            return s;
        }
        public static byte[] EncryptedSSIDPasswordIp(string strSSIDPasswordIp, ref byte[] s)
        {
            byte[] encryptedtext = new byte[strSSIDPasswordIp.Length];
            int index = 0;

            //add key to string, convert to byte[] at the end
            for (int i = 0; i < strSSIDPasswordIp.Length; i++)
            {
                // The cast keeps the low 8 bits of the sum, e.g. 'z' (122) + 200 = 322 becomes 66;
                // the key index wraps every 32 characters.
                encryptedtext[i] = (byte)(strSSIDPasswordIp[i] + s[index]);
                index++;
                if (index >= PASS_LEN) index = 0;
            }
            return encryptedtext;
        }
        /// <summary>
        /// Copies first, then second; if either array is null, reading its Length throws.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            byte[] ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }

        public static bool CompareArrays<T>(T[] expected, T[] actual)
        {
            // Either array being null gives false, even when both are.
            if (expected == null || actual == null)
            {
                return false;
            }

            return expected.SequenceEqual(actual);
        }
    }
}
