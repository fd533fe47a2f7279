namespace Dravario.Security
{
    /// <summary>
    /// RSA密钥对结构体
    /// </summary>
    public class RSAKEY
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="d">私钥指数</param>
        /// <param name="n">模</param>
        /// <param name="e">公钥指数</param>
        public RSAKEY(BigInteger d, BigInteger n, BigInteger e)
        {
            // Values are stored as given, with no check that d, n and e belong together.
            this.d = d;
            this.modulus = n;
            this.exponent = e;
        }

        private BigInteger d;
        /// <summary>
        /// 私钥指数
        /// </summary>
        public BigInteger D
        {
            // This is the exponent that RSA.Encrypt applies.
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

        private BigInteger exponent;
    }
}
