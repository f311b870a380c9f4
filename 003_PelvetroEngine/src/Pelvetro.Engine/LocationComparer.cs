/*
 * Orders MathLocation values by Count, fewer first, then by MathLocation.Compare, mapping LessThan
 * to -1, GreaterThan to 1 and anything else to 0.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine;

public class LocationComparer : IComparer<MathLocation>
{
    public int Compare(MathLocation loc1, MathLocation loc2)
    {
        if (loc1.Count > loc2.Count)
            return 1;
        if (loc1.Count < loc2.Count)
            return -1;
        var locComp = MathLocation.Compare(loc1, loc2);
        if (locComp == LocationCompare.LessThan)
            return -1;
        return locComp == LocationCompare.GreaterThan ? 1 : 0;
    }
}
