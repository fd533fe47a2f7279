/*
 * Block-wise RSA over text using the project's BigInteger type. Encrypt cuts the text into chunks,
 * turns each chunk's bytes into one number, raises it to D mod Modulus and appends it as exactly
 * 256 hex digits. Decrypt cuts its input every 256 characters, raises each piece to Exponent mod
 * Modulus and decodes the bytes back to text. Text is therefore made with the private exponent and
 * read back with the public one. The key-object overloads only unpack RSAPrivateKEY or
 * RSAPublicKEY, and GenKey exports a new provider's parameters into an RSAKEY.
 */
using System.Text;
using System.Security.Cryptography;

namespace Dravario.Security
{
    /// <summary>
    /// RSA算法
    /// </summary>
    public class RSA
    {
        public RSA()
        {


        }

        /// <summary>
        /// 产生RSA密钥，1024比特
        /// </summary>
        public static Dravario.Security.RSAKEY GenKey()
        {
            // A fresh provider makes a new random key pair on each call.
            RSACryptoServiceProvider rsaKEY = new RSACryptoServiceProvider();
            // Passing true exports the private parts as well; without it D is not exported.
            RSAParameters RSAP = rsaKEY.ExportParameters(true);


            BigInteger modulus = new BigInteger(RSAP.Modulus);
            BigInteger exponent = new BigInteger(RSAP.Exponent);
            BigInteger D = new BigInteger(RSAP.D);

            // The arguments go in the order (d, n, e) that RSAKEY's constructor expects, not the
            // order the values were read.
            RSAKEY key = new RSAKEY(D, modulus, exponent);
            return key;
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="source">待加密数据</param>
        /// <param name="D">私钥指数</param>
        /// <param name="Modulus">模</param>
        /// <returns>十六进制表示的加密过的字符串</returns>
        public static string Encrypt(string source, BigInteger D, BigInteger Modulus)
        {
            // Chunks are 128 characters. With ASCII each character is one byte, so a full chunk is
            // 128 bytes.
            int len = source.Length; //明文长度
            int num = 0; //总共拆分次数
            int size = 0; //每次加密长度
            // num is len divided by 128, rounded up. For example, 300 characters give 3 chunks of
            // 128, 128 and 44. An empty source gives 0 chunks and returns an empty string.
            if (len % 128 == 0)
            {
                num = len / 128;
            }

            else
            {
                num = len / 128 + 1;
            }

            string sub = "";
            string result = "";

            for (int i = 0; i < num; i++)
            {
                // len counts the characters not yet taken, so only the last chunk can be shorter
                // than 128.
                if (len >= 128)
                {
                    size = 128;
                }
                else
                {
                    size = len;
                }

                sub = source.Substring(i * 128, size);

                ASCIIEncoding asc = new ASCIIEncoding();
                byte[] src = asc.GetBytes(sub);
                // The chunk's bytes become one number, which modPow raises to D mod Modulus.
                BigInteger plain = new BigInteger(src);

                BigInteger cipher = plain.modPow(D, Modulus);
                //结果字符串，128字节的明文经过RSA算法执行包括指数运算，取模运算，再把结果数字串转化为十六进制的字符串表示
                string newsrc = cipher.ToHexString(); //转换为16进制
                // Every block is left-padded with '0' to 256 hex digits, so Decrypt can cut the
                // output at fixed 256-character steps. For example, a 250-digit result gets 6
                // zeros.
                if (newsrc.Length != 256)
                {
                    int j = 256 - newsrc.Length;
                    string temp = "";
                    for (int k = 0; k < j; k++)
                        temp = temp + "0";
                    newsrc = temp + newsrc;//转换后在最前面补0
                    result = result + newsrc;
                }
                else
                {
                    result = result + newsrc;
                }
                len = len - size;
            } //负责已解密的数据总长度（128*k+len）=总长度

            return result;
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="source">待加密数据</param>
        /// <param name="D">私钥指数</param>
        /// <param name="Modulus">模</param>
        /// <param name="encoding">编码方式（ASCII码（默认）或UTF8（可以解密中文））</param>
        /// <returns>十六进制表示的加密过的字符串</returns>
        public static string Encrypt(string source, BigInteger D, BigInteger Modulus, string encoding)
        {
            int len = source.Length; //明文长度
            int size = 0; //每次加密长度

            string sub = "";
            string result = "";

            // Runs until every character is consumed. Unlike the overload above, the block length
            // is found anew for each block.
            for (int i = 0; len > 0; i++)
            {
                if (len >= 128)
                {
                    size = 128;
                }
                else
                {
                    size = len;
                }

                byte[] src;
                do
                {
                    // source.Length - len is the count of characters already used, so each pass
                    // starts right after the previous block.
                    sub = source.Substring(source.Length - len, size);
                    // size is lowered after the Substring, so when the loop exits, sub is one
                    // character longer than size. That is why len is reduced by sub.Length and not
                    // by size.
                    size--;

                    // Any name other than "ASCII" or "UTF8" falls back to Encoding.Default, and
                    // Decrypt must be given the same name. With UTF8, 128 CJK characters make 384
                    // bytes; the loop shrinks the chunk until 42 characters give 126 bytes,
                    // because 43 give 129.
                    if (encoding == "ASCII")
                    {
                        ASCIIEncoding asc = new ASCIIEncoding();
                        src = asc.GetBytes(sub);
                    }
                    else if (encoding == "UTF8")
                    {
                        UTF8Encoding utf8 = new UTF8Encoding();
                        src = utf8.GetBytes(sub);
                    }
                    else
                    {
                        Encoding def = Encoding.Default;
                        src = def.GetBytes(sub);
                    }
                    // The number must stay below the 1024-bit modulus: 128 bytes at most, the first
                    // under 0x80, and no char split in two. Multi-byte text takes fewer chars a block.
                } while (src.Length > 128 || (src.Length == 128 && src[0] > 0x7F)
                    || (sub.Length < len && char.IsHighSurrogate(sub[sub.Length - 1])));
                BigInteger plain = new BigInteger(src);

                BigInteger cipher = plain.modPow(D, Modulus);
                //结果字符串，128字节的明文经过RSA算法执行包括指数运算，取模运算，再把结果数字串转化为十六进制的字符串表示
                string newsrc = cipher.ToHexString(); //转换为16进制
                // Same left padding to 256 hex digits as the other overload.
                if (newsrc.Length != 256)
                {
                    int j = 256 - newsrc.Length;
                    string temp = "";
                    for (int k = 0; k < j; k++)
                        temp = temp + "0";
                    newsrc = temp + newsrc;//转换后在最前面补0
                    result = result + newsrc;
                }
                else
                {
                    result = result + newsrc;
                }
                len = len - sub.Length;
            } //负责已解密的数据总长度（128*k+len）=总长度

            return result;
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="source">待加密数据</param>
        /// <param name="priKey">RSA私钥</param>
        /// <returns>十六进制表示的加密过的字符串</returns>
        public static string Encrypt(string source, RSAPrivateKEY priKey)
        {
            // Goes to the ASCII-only overload, so its output is meant for Decrypt(string,
            // RSAPublicKEY).
            return Encrypt(source, priKey.D, priKey.Modulus);
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="source">待加密数据</param>
        /// <param name="priKey">RSA私钥</param>
        /// <param name="encoding">编码方式（ASCII码或UTF8（可以解密中文））</param>
        /// <returns>十六进制表示的加密过的字符串</returns>
        public static string Encrypt(string source, RSAPrivateKEY priKey, string encoding)
        {
            // The encoding given here has to be passed again to Decrypt(string, RSAPublicKEY,
            // string).
            return Encrypt(source, priKey.D, priKey.Modulus, encoding);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="source">待解密数据</param>
        /// <param name="Exponent">公钥指数</param>
        /// <param name="Modulus">模</param>
        /// <returns>解密后的明文字符串</returns>
        public static string Decrypt(string source, BigInteger Exponent, BigInteger Modulus)
        {
            // The input is read as hex in 256-character blocks, the width Encrypt pads every block
            // to. num rounds up, so a shorter tail becomes a block of its own.
            int len = source.Length; //明文长度
            int num = 0; //总共拆分次数
            int size = 0; //每次解密长度
            if (len % 256 == 0)
            {
                num = len / 256;
            }

            else
            {
                num = len / 256 + 1;
            }

            string sub = "";
            string result = "";

            for (int i = 0; i < num; i++)
            {
                if (len >= 256)
                {
                    size = 256;
                }
                else
                {
                    size = len;
                }

                sub = source.Substring(i * 256, size);

                // Each block is parsed as base 16 and raised to Exponent mod Modulus, and the
                // resulting bytes are decoded as ASCII.
                BigInteger cipher = new BigInteger(sub, 16); //将十六进制转化成数字串

                BigInteger plain = cipher.modPow(Exponent, Modulus);
                string src = System.Text.Encoding.ASCII.GetString(plain.getBytes());

                // Decoded blocks are joined in order, so the result is the original chunks back to
                // back.
                result = result + src;
                len = len - size;
            }

            return result;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="source">待解密数据</param>
        /// <param name="Exponent">公钥指数</param>
        /// <param name="Modulus">模</param>
        /// <param name="encoding">编码方式（ASCII码或UTF8（可以解密中文））</param>
        /// <returns>解密后的明文字符串</returns>
        public static string Decrypt(string source, BigInteger Exponent, BigInteger Modulus, string encoding)
        {
            int len = source.Length; //明文长度
            int num = 0; //总共拆分次数
            int size = 0; //每次解密长度
            if (len % 256 == 0)
            {
                num = len / 256;
            }

            else
            {
                num = len / 256 + 1;
            }

            string sub = "";
            string result = "";

            for (int i = 0; i < num; i++)
            {
                if (len >= 256)
                {
                    size = 256;
                }
                else
                {
                    size = len;
                }

                sub = source.Substring(i * 256, size);

                BigInteger cipher = new BigInteger(sub, 16); //将十六进制转化成数字串

                BigInteger plain = cipher.modPow(Exponent, Modulus);
                string src;
                // The name must match the one given to Encrypt, and other names use
                // Encoding.Default. Decoding block by block works for UTF8 because that Encrypt
                // never splits a character across blocks.
                if (encoding == "ASCII")
                {
                    src = System.Text.Encoding.ASCII.GetString(plain.getBytes());
                }
                else if (encoding == "UTF8")
                {
                    src = System.Text.Encoding.UTF8.GetString(plain.getBytes());
                }
                else
                {
                    src = System.Text.Encoding.Default.GetString(plain.getBytes());
                }

                result = result + src;
                len = len - size;
            }

            return result;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="source">待解密数据</param>
        /// <param name="pubKey">RSA公钥</param>
        /// <returns>解密后的明文字符串</returns>
        public static string Decrypt(string source, RSAPublicKEY pubKey)
        {
            // Pairs with Encrypt(string, RSAPrivateKEY), the ASCII-only form.
            return Decrypt(source, pubKey.Exponent, pubKey.Modulus);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="source">待解密数据</param>
        /// <param name="pubKey">RSA公钥</param>
        /// <param name="encoding">编码方式（ASCII码或UTF8（可以解密中文））</param>
        /// <returns>解密后的明文字符串</returns>
        public static string Decrypt(string source, RSAPublicKEY pubKey, string encoding)
        {
            return Decrypt(source, pubKey.Exponent, pubKey.Modulus, encoding);
        }
    }
}
