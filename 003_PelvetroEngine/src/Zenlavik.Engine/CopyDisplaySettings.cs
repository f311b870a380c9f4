/*
 * Carries display settings from an original expression onto a result expression built from it, in
 * four passes run by the constructor. Nodes of matching shape are walked first and settings are
 * copied node by node. Then each original subexpression with settings is indexed by expression
 * equality, and result subexpressions found in that index receive those settings. Last, settings
 * whose first parameter is a bare None are stripped everywhere.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
  public class CopyDisplaySettings
  {
    public MathOnlyObj ResultExpr;

    /// <summary>
    /// Maps an original subexpression, found by equality, to clones of its setting properties, so
    /// result nodes outside the matching shape can still be reached.
    /// </summary>
    private readonly Dictionary<MathOnlyObj, List<SettingProperty>> lookup = new Dictionary<MathOnlyObj, List<SettingProperty>>();
    /// <summary>
    /// Subexpressions seen more than once with different settings: they are dropped from lookup and
    /// never added again, so neither conflicting value is chosen.
    /// </summary>
    private readonly HashSet<MathOnlyObj> multipleSettingValues = new HashSet<MathOnlyObj>();
    /// <summary>
    /// Holds the ID of each original node visited by AddOriginalDisplaySettings; the later passes
    /// skip any node whose ID is in this set.
    /// </summary>
    private readonly HashSet<int> SameExpressionID = new HashSet<int>();

    public CopyDisplaySettings(MathOnlyObj resultExpr, MathOnlyObj originalExpr)
    {
      ResultExpr = resultExpr;
      // Order matters: the positional pass must run first to fill SameExpressionID, which the
      // lookup build and the changed-settings pass consult.
      AddOriginalDisplaySettings(ResultExpr, originalExpr);
      BuildDisplaySettingLookup(originalExpr);
      AddChangedDisplaySettings(ResultExpr);
      // Runs last, so None settings brought in by either earlier pass are removed too.
      RemoveDefaultSettings(ResultExpr);
    }

    /// <summary>
    /// A setting whose first parameter is None with no parameters counts as a default and is
    /// removed at every depth; settings without parameters stay.
    /// </summary>
    private void RemoveDefaultSettings(MathOnlyObj expr)
    {
      List<SettingProperty> toRemoveList = null;
      var settings = from item in expr.Properties.Items
                     where item.Type == PropertyType.Setting
                     select item as SettingProperty;
      foreach (var setting in settings)
      {
        if (setting.Expression.ParameterCount > 0)
        {
          var qualifiedValue = setting.Expression.Parameter(1);
          if (qualifiedValue.NameID == NamesCore.None && qualifiedValue.ParameterCount == 0)
          {
            if (toRemoveList == null) toRemoveList = new List<SettingProperty>();
            toRemoveList.Add(setting);
          }
        }
      }

      if (toRemoveList != null)
      {
        // Removal happens after the scan, so Items is not changed while it is being enumerated.
        expr.Properties.Remove(toRemoveList);
      }

      foreach (var parameter in expr)
      {
        RemoveDefaultSettings(parameter);
      }
    }

    /// <summary>
    /// Indexes original subexpressions that have at least one setting. Example: if x appears once
    /// with red and once with blue, the second visit finds the lists differ, moves x to
    /// multipleSettingValues and removes its entry, and a third x is then ignored.
    /// </summary>
    private void BuildDisplaySettingLookup(MathOnlyObj expr)
    {
      // Nodes already handled by position are not indexed, but their children are still visited
      // below.
      if (!SameExpressionID.Contains(expr.ID))
      {
        var numberOfSettings = expr.Properties.Items.Count(item => item.Type == PropertyType.Setting);
        if (numberOfSettings > 0)
        {
          if (lookup.ContainsKey(expr))
          {
            if (!multipleSettingValues.Contains(expr))
            {
              if (!SameSettings(expr, lookup[expr]))
              {
                multipleSettingValues.Add(expr);
                lookup.Remove(expr);
              }
            }
          }
          else if (!multipleSettingValues.Contains(expr))
          {
            var settingProperties = new List<SettingProperty>();
            var settings = from item in expr.Properties.Items
                           where item.Type == PropertyType.Setting
                           select item as SettingProperty;
            foreach (var setting in settings)
            {
              var newSetting = (SettingProperty)setting.CloneMe();
              settingProperties.Add(newSetting);
            }

            lookup.Add(expr, settingProperties);
          }
        }
      }

      foreach (var parameter in expr)
      {
        BuildDisplaySettingLookup(parameter);
      }
    }

    private bool SameSettings(MathOnlyObj expr, List<SettingProperty> settingList)
    {
      var settings = from item in expr.Properties.Items
                     where item is SettingProperty
                     select item as SettingProperty;
      // Two lists count as the same when they have equal counts and each current setting
      // expression equals some stored one; order does not matter.
      if (settings.Count() != settingList.Count) return false;
      foreach (var setting in settings)
      {
        var foundIt = false;
        foreach (var storedSetting in settingList)
        {
          if (setting.Expression.Equals(storedSetting.Expression))
          {
            foundIt = true;
            break;
          }
        }

        if (!foundIt) return false;
      }

      return true;
    }

    /// <summary>
    /// Walks both trees in step while each pair of nodes has the same name and parameter count, and
    /// stops that branch at the first mismatch. Example: f(a, g(b)) against f(a, h(b)) matches at f
    /// and at a, but stops at g against h, leaving b to the lookup pass.
    /// </summary>
    private void AddOriginalDisplaySettings(MathOnlyObj newExpr, MathOnlyObj originalExpr)
    {
      if (newExpr.NameID == originalExpr.NameID && newExpr.ParameterCount == originalExpr.ParameterCount)
      {
        var originalSettings = from item in originalExpr.Properties.Items
                               where item.Type == PropertyType.Setting
                               select item as SettingProperty;

        foreach (var originalSetting in originalSettings)
        {
          if (!HasSetting(newExpr, originalSetting))
          {
            // Settings already on the new node win; only setting names it lacks are cloned over.
            newExpr.Properties.Add(originalSetting.CloneMe());
          }
        }

        // Recorded after copying, so BuildDisplaySettingLookup and AddChangedDisplaySettings skip
        // this node.
        SameExpressionID.Add(originalExpr.ID);
        for (int index = 1; index <= originalExpr.ParameterCount; ++index)
        {
          MathOnlyObj originalParam = originalExpr.Parameter(index);
          MathOnlyObj newParam = newExpr.Parameter(index);
          AddOriginalDisplaySettings(newParam, originalParam);
        }
      }
    }

    /// <summary>
    /// Adds the indexed settings to result nodes equal to an original subexpression, skips names a
    /// node already has, and always recurses into every parameter.
    /// </summary>
    private void AddChangedDisplaySettings(MathOnlyObj newExpr)
    {
      if (!SameExpressionID.Contains(newExpr.ID))
      {
        if (lookup.ContainsKey(newExpr))
        {
          foreach (var setting in lookup[newExpr])
          {
            if (!HasSetting(newExpr, setting))
            {
              newExpr.Properties.Add(setting.CloneMe());
            }
          }
        }
      }

      foreach (var parameter in newExpr)
      {
        AddChangedDisplaySettings(parameter);
      }
    }

    /// <summary>
    /// Compares only the name of the setting expression, so a setting with the same name but
    /// another value counts as present.
    /// </summary>
    private bool HasSetting(MathOnlyObj newExpr, SettingProperty setting)
    {
      foreach (var item in newExpr.Properties.Items)
      {
        if (item is SettingProperty propSetting)
        {
          if (propSetting.Expression.NameID == setting.Expression.NameID)
          {
            return true;
          }
        }
      }

      return false;
    }
  }
}
