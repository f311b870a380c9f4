/*
 * Two IComparer implementations for sorting. Strings sort lowercase-initial before
 * uppercase-initial, otherwise by string.Compare. MathLocation values sort by Count, then by
 * MathLocation.Compare.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    public class LowerThenUpperComparer : IComparer<string>
    {
        /// <summary>
        /// Example: "zeta" sorts before "Alpha" because lowercase wins. "apple" vs "avocado" falls
        /// to string.Compare, as do null or empty strings.
        /// </summary>
        public int Compare(string x, string y)
        {
            if (x != null && x.Length > 0 && y != null && y.Length > 0)
            {
                char chFirst = x[0];
                char chSecond = y[0];

                if (Char.IsUpper(chFirst) && Char.IsLower(chSecond))
                    return 1;

                if (Char.IsLower(chFirst) && Char.IsUpper(chSecond))
                    return -1;
            }

            return string.Compare(x, y);
        }
    }

    public class LocationComparer : IComparer<MathLocation>
    {
        /// <summary>
        /// A smaller Count sorts first. With equal counts, any result other than LessThan or
        /// GreaterThan counts as equal.
        /// </summary>
        public int Compare(MathLocation loc1, MathLocation loc2)
        {
            if (loc1.Count > loc2.Count)
                return 1;

            if (loc1.Count < loc2.Count)
                return -1;

            LocationCompare compRes = MathLocation.Compare(loc1, loc2);

            if (compRes == LocationCompare.LessThan)
                return -1;

            return compRes == LocationCompare.GreaterThan ? 1 : 0;
        }
    }
}
