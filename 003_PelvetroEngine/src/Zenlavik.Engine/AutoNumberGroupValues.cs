/*
 * Keeps hierarchical counters for one numbering group, one entry per level, like nested section
 * numbers. Increment advances one level and resets deeper levels to 0, and BuildValueExpression
 * then reads the counters up to that level.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
  public class AutoNumberGroupValues
  {
    public MathOnlyObj GroupID;

    private readonly List<int> currentValues = new List<int>();

    public AutoNumberGroupValues(MathOnlyObj groupId)
    {
      this.GroupID = groupId;
    }

    public AutoNumberGroupValues(AutoNumberGroupValues group)
    {
      GroupID = new MathOnlyObj(group.GroupID);
      foreach (var currentValue in group.currentValues)
      {
        currentValues.Add(currentValue);
      }
    }

    /// <summary>
    /// Levels are 1-based, and levels below 1 change nothing. Example: Increment(1) on [2,3] gives
    /// [3,0], Increment(2) then gives [3,1], and Increment(3) appends a 1 to give [3,1,1].
    /// </summary>
    public void Increment(int level)
    {
      if (level < 1)
      {
        return;
      }

      if (currentValues.Count >= level)
      {
        ++currentValues[level - 1];
      }

      // Missing levels are filled with 1, so Increment(3) on an empty group yields [1,1,1].
      while (currentValues.Count < level)
      {
        currentValues.Add(1);
      }

      // If a Level has a 0, change it to 1. This should not happen.
      for (var index = 0; index < level; ++index)
      {
        if (currentValues[index] == 0)
        {
          currentValues[index] = 1;
        }
      }

      // Reset current values above the level to 0.
      if (currentValues.Count > level)
      {
        for (var index = level; index < currentValues.Count; ++index)
        {
          currentValues[index] = 0;
        }
      }
    }

    /// <summary>
    /// Returns a single number for level 1 and a list of the first level counters for levels 2 to
    /// 19. Any other level, including 0, gives the number 1.
    /// </summary>
    internal MathOnlyObj BuildValueExpression(int level)
    {
      const int MaxLevels = 20;

      if (level >= 0 && level < MaxLevels)
      {
        if (level > 1)
        {
          var expr = new MathOnlyObj(NamesCode.List);

          var i = 0;
          foreach (var value in currentValues)
          {
            ++i;
            if (i > level) break;
            expr.Add(MathCommon.NewNumber(value));
          }

          return expr;
        }
        else
        if (level == 1)
        {
          return MathCommon.NewNumber(currentValues[0]);
        }
      }

      return MathCommon.NewNumber(1);
    }
  }
}
