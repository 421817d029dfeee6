/*
 * Hashes text with MD5 and returns it as hex, hashing null as the empty string's UTF-8 bytes.
 */
using System.Security.Cryptography;
using System.Text;

namespace QuabeRex.Utils
{
    public static class MTSecurity
    {
        /// <summary>The MD5 of the text's UTF-8 bytes as 32 lower-case hex digits.</summary>
        public static string Md5Sum(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder sb = new StringBuilder(32);
                // "x2" pads every byte to two digits (0x0A gives "0a"), so the 16 bytes always
                // make 32 characters.
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
