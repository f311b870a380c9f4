/*
 * Holds the counter groups used by auto-numbering, found by a key expression and created on first
 * use. It also reads the nesting level from an AutoNumberGroup expression.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
  public abstract class AutoNumberBase
  {
    protected Dictionary<MathOnlyObj, AutoNumberGroupValues> groupList = new Dictionary<MathOnlyObj, AutoNumberGroupValues>();

    protected AutoNumberGroupValues GetGroup(MathOnlyObj groupId)
    {
      var key = new MathOnlyObj(groupId);
      // The highlight is cleared on the key before lookup, and the stored key is made from it, so
      // stored keys never carry a highlight.
      key.ClearHighlight();

      AutoNumberGroupValues group;
      if (groupList.ContainsKey(key))
      {
        group = groupList[key];
      }
      else
      {
        group = new AutoNumberGroupValues(key);
        groupList.Add(new MathOnlyObj(key), group);
      }

      return group;
    }

    protected int GetLevel(MathOnlyObj groupId)
    {
      if (groupId.NameID == NamesRegions.AutoNumberGroup &&
          groupId.ParameterCount == 2)
      {
        var levelExpr = groupId.Parameter(2);
        if (levelExpr.NameID == NamesMath.Num && levelExpr.Value != null)
        {
          return (int)levelExpr.Value.Value;
        }
      }

      // Falls back to level 1 when the second parameter is not a number with a value, so
      // AutoNumberGroup(g, x) counts at level 1.
      return 1;
    }
  }
}
