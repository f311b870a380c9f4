/*
 * Accepts symbols whose root name is one of six fixed region names, such as Items or ItemList. The
 * static set is filled once, so every instance tests against the same names.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
  public class CompareRegions : ISymComparer
  {
    private static readonly HashSet<int> regionNames = new HashSet<int>();

    static CompareRegions()
    {
      regionNames.Add(NamesRegions.Items);
      regionNames.Add(NamesRegions.InsertItem);
      regionNames.Add(NamesRegions.DeleteItems);
      regionNames.Add(NamesRegions.ItemList);
      regionNames.Add(NamesRegions.ContentList);
      regionNames.Add(NamesRegions.FormattedRegion);
    }

    public bool IsIncluded(SymComparerItem item)
    {
      var rootNameID = MathCommon.RootNameID(item.NameID);

      return regionNames.Contains(rootNameID);
    }
  }
}
