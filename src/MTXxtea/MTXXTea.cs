/*
 * Encrypts text to bytes and decrypts bytes back to text with XXTEA. Encrypt turns the text into
 * little-endian words plus a length word, mixes them with the key words and returns the words as
 * bytes. DecryptToString runs these steps in reverse and uses the stored length to trim the
 * padding and to reject input that does not decode.
 */
using System;
using System.Text;

namespace MTXxtea
{
    /// <summary>
    /// XXTEA block cipher over UTF-8 text. The plain bytes are padded to whole 32-bit words with the
    /// byte length in a last word; the key is the UTF-8 bytes of the key string, cut or zero-padded
    /// to 16 bytes.
    /// </summary>
    public static class MTXXTea
    {
        private const uint DELTA = 0x9E3779B9;

        public static byte[] Encrypt(string data, string key)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data ?? string.Empty);
            return ToBytes(Encrypt(ToWords(bytes, true), KeyWords(key)), false);
        }

        /// <summary>The decrypted text, or null when the data is not a cipher text of this key.</summary>
        public static string DecryptToString(byte[] data, string key)
        {
            // Cipher text is always whole words, so other lengths are rejected before decrypting.
            if (data == null || data.Length == 0 || data.Length % 4 != 0) return null;
            byte[] bytes = ToBytes(Decrypt(ToWords(data, false), KeyWords(key)), true);
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        private static uint[] KeyWords(string key)
        {
            byte[] k = new byte[16];
            byte[] src = Encoding.UTF8.GetBytes(key ?? string.Empty);
            Array.Copy(src, k, Math.Min(16, src.Length));
            return ToWords(k, false);
        }

        private static uint MX(uint sum, uint y, uint z, int p, uint e, uint[] k)
        {
            // The key word is picked by the low two bits of the position XOR e, and e changes each
            // round with sum.
            return (((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (k[(p & 3) ^ e] ^ z));
        }

        private static uint[] Encrypt(uint[] v, uint[] k)
        {
            int n = v.Length - 1;
            if (n < 1) return v;
            uint z = v[n], y, sum = 0, e;
            // The round count shrinks as the block grows: 3 words (n = 2) give 6 + 52 / 3 = 23
            // rounds.
            int p, q = 6 + 52 / (n + 1);
            while (q-- > 0)
            {
                sum = unchecked(sum + DELTA);
                e = sum >> 2 & 3;
                for (p = 0; p < n; p++)
                {
                    y = v[p + 1];
                    z = unchecked(v[p] += MX(sum, y, z, p, e, k));
                }
                y = v[0];
                z = unchecked(v[n] += MX(sum, y, z, p, e, k));
            }
            return v;
        }

        private static uint[] Decrypt(uint[] v, uint[] k)
        {
            int n = v.Length - 1;
            if (n < 1) return v;
            uint z, y = v[0], e;
            int p, q = 6 + 52 / (n + 1);
            // Decryption starts from the sum that encryption ended with and steps it back to 0, so
            // it runs the same number of rounds in reverse position order.
            uint sum = unchecked((uint)(q * DELTA));
            while (sum != 0)
            {
                e = sum >> 2 & 3;
                for (p = n; p > 0; p--)
                {
                    z = v[p - 1];
                    y = unchecked(v[p] -= MX(sum, y, z, p, e, k));
                }
                z = v[n];
                y = unchecked(v[0] -= MX(sum, y, z, p, e, k));
                sum = unchecked(sum - DELTA);
            }
            return v;
        }

        private static uint[] ToWords(byte[] data, bool withLength)
        {
            int n = (data.Length + 3) / 4;
            uint[] result = new uint[withLength ? n + 1 : n];
            if (withLength) result[n] = (uint)data.Length;
            // Byte i goes into word i / 4 at bit 8 * (i % 4). For example, 5 bytes fill words 0
            // and 1, and with withLength, word 2 holds 5.
            for (int i = 0; i < data.Length; i++) result[i >> 2] |= (uint)data[i] << ((i & 3) << 3);
            return result;
        }

        private static byte[] ToBytes(uint[] data, bool withLength)
        {
            int n = data.Length << 2;
            if (withLength)
            {
                int m = (int)data[data.Length - 1];
                n -= 4;
                // The stored length must fit the words before it with at most 3 padding bytes. For
                // example, 3 words leave n = 8, so only lengths 5 to 8 pass; any other value means
                // a wrong key or wrong data, and null is returned.
                if (m < n - 3 || m > n) return null;
                n = m;
            }
            byte[] result = new byte[n];
            for (int i = 0; i < n; i++) result[i] = (byte)(data[i >> 2] >> ((i & 3) << 3));
            return result;
        }
    }
}
