namespace Dravario.Security
{
    /// <summary>
    /// RSA公钥结构体
    /// </summary>
    public class RSAPublicKEY
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="n">模</param>
        /// <param name="e">公钥指数</param>
        public RSAPublicKEY(BigInteger n, BigInteger e)
        {
            // Values are stored as given. RSA.Decrypt(source, pubKey) raises each block to
            // Exponent modulo Modulus.
            this.modulus = n;
            this.exponent = e;
        }

        private BigInteger modulus;
        /// <summary>
        /// 模
        /// </summary>
        public BigInteger Modulus
        {
            get { return modulus; }
        }

        private BigInteger exponent;
        /// <summary>
        /// 公钥指数
        /// </summary>
        public BigInteger Exponent
        {
            get { return exponent; }
        }
    }
}
