/*
 * DES with one fixed IV shared by both methods. The key is the first eight characters of Key,
 * taken as Encoding.Default bytes. Encrypt returns the ciphertext as Base64, and Decrypt takes
 * that Base64 back to text. Any exception inside the try makes either method return an empty
 * string, so an empty result cannot be told apart from empty plaintext.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Dravario.Security
{
    public static class MyDES64
    {
        /// <summary>
        /// Both methods use this same IV, so text can be read back only with this IV and the same
        /// key.
        /// </summary>
        static byte[] IV = new byte[8] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

        public static string Encrypt(string str, string Key)
        {
            // Key needs at least eight characters. In Encrypt this Substring runs before the try,
            // so a shorter key throws here instead of returning empty.
            byte[] bKey = System.Text.Encoding.Default.GetBytes(Key.Substring(0, 8)); //密钥
            byte[] bIV = IV; // 向量  

            byte[] bToEncrypt = System.Text.Encoding.Default.GetBytes(str);  //实际要被加密的信息  

            try
            {
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, DES.CreateEncryptor(bKey, bIV), CryptoStreamMode.Write);
                cs.Write(bToEncrypt, 0, bToEncrypt.Length);
                // FlushFinalBlock writes the padded last block. Without it ms would lack the final
                // block.
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string Decrypt(string DecryptStr, string Key)
        {
            try
            {
                byte[] bKey = System.Text.Encoding.Default.GetBytes(Key.Substring(0, 8)); //密钥
                byte[] bIV = IV; // 向量  

                byte[] bToDecrypt = Convert.FromBase64String(DecryptStr);  //实际要被解密的信息 
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();
                // Writes the ciphertext through a decryptor into an empty stream. A wrong key or
                // bad padding throws at FlushFinalBlock and ends in the catch.
                CryptoStream cs = new CryptoStream(ms, DES.CreateDecryptor(bKey, bIV), CryptoStreamMode.Write);
                cs.Write(bToDecrypt, 0, bToDecrypt.Length);
                cs.FlushFinalBlock();
                return System.Text.Encoding.Default.GetString(ms.ToArray());
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
