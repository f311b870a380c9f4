/*
 * Turns numbered-format expressions into their current counter values, with one counter group for
 * each pair of group expression and style. Update handles a NumberedFormat whose first parameter
 * is AutoNumberGroup(group, level): it advances that group at the level and returns the number or
 * list of numbers. Any other expression comes back as a new copy.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
  public class AutoNumber : AutoNumberBase
  {
    public AutoNumber()
    {
    }

    /// <summary>
    /// Each group is rebuilt through the AutoNumberGroupValues copy constructor, which copies its
    /// counter list, so counting here does not advance the source's counters.
    /// </summary>
    public AutoNumber(Dictionary<MathOnlyObj, AutoNumberGroupValues> baseGroupList)
    {
      groupList = new Dictionary<MathOnlyObj, AutoNumberGroupValues>();
      foreach (var key in baseGroupList.Keys)
      {
        var newGroup = new AutoNumberGroupValues(baseGroupList[key]);
        groupList.Add(new MathOnlyObj(key), newGroup);
      }
    }

    public MathOnlyObj Update(MathOnlyObj expr)
    {
      if (expr.NameID == NamesRegions.NumberedFormat &&
          expr.ParameterCount == 2)
      {
        var groupIdExpr = expr.Parameter(1);
        var styleIdExpr = expr.Parameter(2);

        if (groupIdExpr.NameID == NamesRegions.AutoNumberGroup &&
            groupIdExpr.ParameterCount == 2)
        {
          // The key pairs the group name with the style, so one group name used with two styles
          // counts separately.
          var groupId = BuildKeyExpression(groupIdExpr.Parameter(1), styleIdExpr);
          var group = GetGroup(groupId);

          var level = GetLevel(groupIdExpr);

          // Increment runs first, so the value built next holds the number just assigned.
          group.Increment(level);
          return group.BuildValueExpression(level);
        }
      }

      return new MathOnlyObj(expr);
    }

    private MathOnlyObj BuildKeyExpression(MathOnlyObj groupId, MathOnlyObj styleId)
    {
      return new MathOnlyObj(NamesCode.List)
      {
        groupId,
        styleId
      };
    }
  }
}
