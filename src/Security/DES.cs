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
            byte[] bykey = System.Text.Encoding.ASCII.GetBytes(strDESKey);
            byte[] byiv = System.Text.Encoding.ASCII.GetBytes(strDESIV);

            DESCryptoServiceProvider objDes = new DESCryptoServiceProvider();
            MemoryStream objMemStrm = new MemoryStream();
            CryptoStream objCryStrm = new CryptoStream(objMemStrm, objDes.CreateEncryptor(bykey, byiv), CryptoStreamMode.Write);
            StreamWriter objSwEncrypt = new StreamWriter(objCryStrm);
            objSwEncrypt.WriteLine(strPlain);
            objSwEncrypt.Close();
            objCryStrm.Close();

            byte[] byt = objMemStrm.ToArray();
            objMemStrm.Close();

            return System.Text.Encoding.Unicode.GetString(byt);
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
            byte[] cipherText = System.Text.Encoding.Unicode.GetBytes(strCipher);

            DESCryptoServiceProvider objDes = new DESCryptoServiceProvider();
            MemoryStream objMemStrm = new MemoryStream(cipherText);
            CryptoStream objCryStrm = new CryptoStream(objMemStrm, objDes.CreateDecryptor(byKey, byIV), CryptoStreamMode.Read);
            StreamReader objSrDecrypt = new StreamReader(objCryStrm);

            string strPlainTex = objSrDecrypt.ReadLine();
            objSrDecrypt.Close();
            objCryStrm.Close();
            objMemStrm.Close();

            return strPlainTex;
        }
    }
}
