using System;

namespace Zenlavik.Engine
{
    /// <summary>
    /// Structure for a double precision value from or to text
    /// </summary>
    internal struct MyDouble
    {
        #region Fields and Properties

        private readonly ulong bits;

        public MyDouble(double d)
        {
            // The unchecked cast keeps the raw IEEE 754 bit pattern, so negative doubles set the
            // top bit instead of failing a range check.
            bits = unchecked((ulong) BitConverter.DoubleToInt64Bits(d));
        }

        /// <summary>
        /// Gets the sign portion of the value
        /// </summary>
        public int Sign
        {
            // Bit 63 is the IEEE 754 sign bit. It is set for negative values, including -0.0.
            get { return bits.Bit(63); }
        }

        /// <summary>
        /// Gets the mantissa portion of the value
        /// </summary>
        public ulong Mantissa
        {
            get { return bits.Bits(51, 0); }
        }

        /// <summary>
        /// Gets the exponent portion of the value
        /// </summary>
        public int Exponent
        {
            // This is the raw biased field (0..2047), not the power of two.
            get { return unchecked((int) bits.Bits(62, 52)); }
        }

        /// <summary>
        /// Allow implicit conversion from double to MyDouble.
        /// </summary>
        /// <param name="d">The double value to convert to a MyDouble</param>
        /// <returns>An equivalent MyDouble structure to the double passed for param d</returns>
        public static implicit operator MyDouble(double d)
        {
            return (new MyDouble(d));
        }

        #endregion


        #region Utility Functions

        /// <summary>
        /// Splits a double into its reduced mantissa and binary exponent.
        /// </summary>
        /// <param name="d">The double value to convert.</param>
        public static void ToExactString(double d)
        {
            var dbl = BitConverter.DoubleToInt64Bits(d);
            // Note: 11 bit exponent [62:52]
            int exponent = unchecked((int) ((dbl >> 52) & ((1 << 11) - 1)));
            // Note: mantissa is 1.xxxxx so we lose the most likely 1 and store the rest as 52 bits [51:0]
            // implicitly tacking the 53rd bit to 1 if the exponent is not zero
            long mantissa = dbl & ((1L << 52) - 1);
            // Special case for 0
            if (exponent == 0) exponent++;
            else mantissa |= (1L << 52);
            // 1075 is the 1023 bias plus the 52 fraction bits, so the value equals mantissa *
            // 2^exponent. For 1.0, the field is 1023 and the mantissa is 2^52, giving -52. The
            // loop then reduces this to mantissa 1, exponent 0.
            exponent -= 1075;
            // The zero test stops the loop for 0.0, whose mantissa never gains a low set bit.
            while (mantissa != 0 && (mantissa & 1) == 0)
            {
                mantissa >>= 1;
                exponent++;
            }
        }

        #endregion
    }
}
