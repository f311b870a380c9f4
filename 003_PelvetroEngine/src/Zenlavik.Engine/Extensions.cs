/*
 * Bit-field helpers for a 64-bit value: range extraction and most-significant-first bit sequences
 * build on single-bit reads, and a join concatenates items with no separator.
 */
using System;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal static class Extensions
    {
        public static int Bit(this ulong x, int bit)
        {
            return unchecked((int) ((x >> bit) & 1));
        }

        /// <summary>
        /// Example: high 62 and low 52 shift left by 1, then right by 53, which leaves bits 62..52
        /// as an 11-bit value in the low bits.
        /// </summary>
        public static ulong Bits(this ulong x, int high, int low)
        {
            // Zero out the bits to the left of "high"
            x <<= 63 - high;
            unchecked
            {
                x >>= low + 63 - high;
                return x;
            }
        }

        public static IEnumerable<int> BitSeq(this ulong x, int high, int low)
        {
            int bit = high;
            while (bit >= low)
            {
                yield return (x.Bit(bit));
                bit--;
            }
        }

        public static String Join<T>(this IEnumerable<T> seq)
        {
            return String.Concat(seq);
        }
    }
}
