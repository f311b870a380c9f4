/*
 * Accepts a symbol that is executable, whose root name is in the Settings or Commands namespace,
 * or that is one of six region names. The || chain stops at the first passing test, so the
 * definition lookup in the executable test runs for every item. CompareRegions holds an identical
 * set of region names.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
  public class CompareExecutableAndSettingsAndRegions : CompareExecutable
  {
    /// <summary>
    /// Filled once by the static constructor before first use; membership is tested on root name
    /// identifiers.
    /// </summary>
    private static readonly HashSet<int> regionNames = new HashSet<int>();
    static CompareExecutableAndSettingsAndRegions()
    {
      regionNames.Add(NamesRegions.Items);
      regionNames.Add(NamesRegions.InsertItem);
      regionNames.Add(NamesRegions.DeleteItems);
      regionNames.Add(NamesRegions.ItemList);
      regionNames.Add(NamesRegions.ContentList);
      regionNames.Add(NamesRegions.FormattedRegion);
    }

    public CompareExecutableAndSettingsAndRegions(ITypeComparer typeComparer) : base(typeComparer)
    {
    }

    public override bool IsIncluded(SymComparerItem item)
    {
      return IsIncludedExecutable(item) || IsIncludedSetting(item) || IsIncludedRegion(item) || IsIncludedCommand(item);
    }

    private bool IsIncludedRegion(SymComparerItem item)
    {
      var rootNameID = MathCommon.RootNameID(item.NameID);
      return regionNames.Contains(rootNameID);
    }

    private bool IsIncludedSetting(SymComparerItem item)
    {
      var rootNameID = MathCommon.RootNameID(item.NameID);
      return MathCommon.NameList.GetNamespaceName(rootNameID) == "Settings";
    }

    private bool IsIncludedCommand(SymComparerItem item)
    {
      var rootNameID = MathCommon.RootNameID(item.NameID);
      return MathCommon.NameList.GetNamespaceName(rootNameID) == "Commands";
    }
  }
}
