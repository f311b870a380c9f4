/*
 * Accepts symbols whose root name was registered through AddItem. The set is static, so a name
 * added through any instance applies to all instances.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
  public class CompareListOfItems : ISymComparer
  {
    private static readonly HashSet<int> itemNames = new HashSet<int>();

    public bool IsIncluded(SymComparerItem item)
    {
      var rootNameID = MathCommon.RootNameID(item.NameID);
      return itemNames.Contains(rootNameID);
    }

    public void AddItem(int nameId)
    {
      itemNames.Add(nameId);
    }
  }
}
