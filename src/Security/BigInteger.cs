using System;
using System.Globalization;

namespace Dravario.Security
{
    /// <summary>
    /// Unsigned big number for the RSA code; the arithmetic is System.Numerics.BigInteger's.
    /// </summary>
    public class BigInteger
    {
        private readonly System.Numerics.BigInteger value;

        private BigInteger(System.Numerics.BigInteger value)
        {
            this.value = value;
        }

        /// <summary>
        /// The bytes as an unsigned big-endian number.
        /// </summary>
        public BigInteger(byte[] bytes)
        {
            // Little-endian with a zero byte on top, so the number is never read as negative.
            byte[] little = new byte[bytes.Length + 1];
            for (int i = 0; i < bytes.Length; i++)
            {
                little[i] = bytes[bytes.Length - 1 - i];
            }
            value = new System.Numerics.BigInteger(little);
        }

        /// <summary>
        /// The digits in radix 10 or 16; any other character throws FormatException.
        /// </summary>
        public BigInteger(string digits, int radix)
        {
            if (radix == 10)
            {
                value = System.Numerics.BigInteger.Parse(digits, NumberStyles.None, CultureInfo.InvariantCulture);
            }
            else if (radix == 16)
            {
                // The leading 0 keeps a first digit of 8 or more from being read as a sign.
                value = System.Numerics.BigInteger.Parse("0" + digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            }
            else
            {
                throw new ArgumentOutOfRangeException("radix");
            }
        }

        public BigInteger modPow(BigInteger exponent, BigInteger modulus)
        {
            return new BigInteger(System.Numerics.BigInteger.ModPow(value, exponent.value, modulus.value));
        }

        /// <summary>
        /// Upper-case hex with no leading zeros.
        /// </summary>
        public string ToHexString()
        {
            string hex = value.ToString("X").TrimStart('0');
            return hex == "" ? "0" : hex;
        }

        /// <summary>
        /// The unsigned big-endian bytes with no leading zero byte.
        /// </summary>
        public byte[] getBytes()
        {
            byte[] little = value.ToByteArray();
            int length = little.Length;
            while (length > 0 && little[length - 1] == 0)
            {
                length--;
            }
            byte[] big = new byte[length];
            for (int i = 0; i < length; i++)
            {
                big[i] = little[length - 1 - i];
            }
            return big;
        }
    }
}
