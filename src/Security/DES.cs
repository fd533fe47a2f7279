using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Dravario.Security
{
    /// <summary>
    /// DES算法
    /// </summary>
    public class DES
    {
        /// <summary>
        /// DES加密字符串
        /// </summary>
        /// <param name="strPlain">待加密字符串</param>
        /// <param name="strDESKey">密钥，需要为8位的ASCII字符串</param>
        /// <param name="strDESIV">向量，需要为8位的ASCII字符串</param>
        /// <returns>返回8位ASCII字符串的加密结果</returns>
        public static string DESEncrypt(string strPlain, string strDESKey, string strDESIV)
        {
            // DES needs an 8-byte key and an 8-byte IV. ASCII gives one byte per char, so each
            // string must be exactly 8 chars, and any non-ASCII char becomes '?'.
            byte[] bykey = System.Text.Encoding.ASCII.GetBytes(strDESKey);
            byte[] byiv = System.Text.Encoding.ASCII.GetBytes(strDESIV);

            DESCryptoServiceProvider objDes = new DESCryptoServiceProvider();
            MemoryStream objMemStrm = new MemoryStream();
            CryptoStream objCryStrm = new CryptoStream(objMemStrm, objDes.CreateEncryptor(bykey, byiv), CryptoStreamMode.Write);
            StreamWriter objSwEncrypt = new StreamWriter(objCryStrm);
            // WriteLine adds Environment.NewLine after the text, and DESDecrypt takes it off
            // again.
            objSwEncrypt.WriteLine(strPlain);
            // Closing the writer flushes it and closes the crypto stream, which writes the final
            // padded block. The cipher bytes are complete only after this.
            objSwEncrypt.Close();
            objCryStrm.Close();

            // ToArray still works after the MemoryStream has been closed.
            byte[] byt = objMemStrm.ToArray();
            objMemStrm.Close();

            // Each byte pair becomes one char as it is; decoding as UTF-16 would replace a lone
            // surrogate and lose the cipher.
            char[] chars = new char[byt.Length / 2];
            // DES output is a whole number of 8-byte blocks, so its length is always even. For
            // example, 16 bytes give 8 chars with nothing left over.
            System.Buffer.BlockCopy(byt, 0, chars, 0, byt.Length);
            return new string(chars);
        }

        /// <summary>
        /// DES解密字符串
        /// </summary>
        /// <param name="strCipher">待解密字符串</param>
        /// <param name="strDESKey">密钥，需要为8位的ASCII字符串</param>
        /// <param name="strDESIV">向量，需要为8位的ASCII字符串</param>
        /// <returns>返回解密后的ASCII字符串</returns>
        public static string DESDecrypt(string strCipher, string strDESKey, string strDESIV)
        {
            byte[] byKey = System.Text.Encoding.ASCII.GetBytes(strDESKey);
            byte[] byIV = System.Text.Encoding.ASCII.GetBytes(strDESIV);
            // This reverses the packing in DESEncrypt: each char gives two bytes, so 8 chars give
            // 16 cipher bytes.
            byte[] cipherText = new byte[strCipher.Length * 2];
            System.Buffer.BlockCopy(strCipher.ToCharArray(), 0, cipherText, 0, cipherText.Length);

            DESCryptoServiceProvider objDes = new DESCryptoServiceProvider();
            MemoryStream objMemStrm = new MemoryStream(cipherText);
            CryptoStream objCryStrm = new CryptoStream(objMemStrm, objDes.CreateDecryptor(byKey, byIV), CryptoStreamMode.Read);
            StreamReader objSrDecrypt = new StreamReader(objCryStrm);

            string strPlainTex = objSrDecrypt.ReadToEnd();
            objSrDecrypt.Close();
            objCryStrm.Close();
            objMemStrm.Close();

            // Only the line end that WriteLine added is taken off; the text's own lines stay.
            if (strPlainTex.EndsWith(System.Environment.NewLine))
            {
                strPlainTex = strPlainTex.Substring(0, strPlainTex.Length - System.Environment.NewLine.Length);
            }
            return strPlainTex;
        }
    }
}
