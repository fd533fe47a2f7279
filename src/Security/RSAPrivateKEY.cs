namespace Dravario.Security
{
    /// <summary>
    /// RSA私钥结构体
    /// </summary>
    public class RSAPrivateKEY
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="d">私钥指数</param>
        /// <param name="n">模</param>
        public RSAPrivateKEY(BigInteger d, BigInteger n)
        {
            // Values are stored as given. RSA.Encrypt(source, priKey) raises each block to D
            // modulo Modulus.
            this.d = d;
            this.modulus = n;
        }

        private BigInteger d;
        /// <summary>
        /// 私钥指数
        /// </summary>
        public BigInteger D
        {
            get { return d; }
        }

        private BigInteger modulus;
        /// <summary>
        /// 模
        /// </summary>
        public BigInteger Modulus
        {
            get { return modulus; }
        }
    }
}
