/*
 * Hashes the Encoding.Default bytes of a string with MD5 and returns the digest as hex text.
 */
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;


namespace Dravario.Security
{
    public class MD5
    {
        /// <summary>
        /// MD5哈希摘要算法 
        /// </summary>
        /// <param name="input">待摘要的字符串</param>
        /// <returns>返回十六进制</returns>
        public static string ComputeHash(string input)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(input));

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // X2 gives two uppercase digits per byte, for example 0x0A becomes "0A", so the
                // 16-byte digest always yields 32 characters.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
