/*
 * Writes an integer as a Roman numeral by greedily taking the largest table value that still fits,
 * then lowercasing the result when small is set.
 */
using System.Text;

namespace Pelvetro.Engine
{
    // Roman numerals for the ConvertToRomanNumeral / ConvertToRomanNumeralSmall functions (e.g. list numbering).
    public static class RomanNumerals
    {
        /// <summary>
        /// The values and numerals are paired by index, largest first; for example 1994 takes 1000,
        /// 900, 90 and 4, giving MCMXCIV.
        /// </summary>
        private static readonly int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        private static readonly string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        public static string ToRomanNumeral(int number, bool small)
        {
            var result = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                // Zero or a negative number never reaches any value, so the result is empty.
                while (number >= values[i])
                {
                    result.Append(numerals[i]);
                    number -= values[i];
                }
            }

            return small ? result.ToString().ToLowerInvariant() : result.ToString();
        }
    }
}
