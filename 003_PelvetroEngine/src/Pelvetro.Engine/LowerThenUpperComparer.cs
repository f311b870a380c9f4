/*
 * When both strings are non-empty and their first letters differ in case, the lowercase-initial
 * one sorts first ("b" before "A"); otherwise string.Compare decides.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine;

public class LowerThenUpperComparer : IComparer<string>
{
    public int Compare(string x, string y)
    {
        if ((x != null) && (x.Length > 0) && (y != null) && (y.Length > 0))
        {
            var xChar = x[0];
            var yChar = y[0];
            if (char.IsUpper(xChar) && char.IsLower(yChar))
                return 1;

            if (char.IsLower(xChar) && char.IsUpper(yChar))
                return -1;
        }

        return string.Compare(x, y);
    }
}
