/*
 * Reads type-inference test settings from an expression that is either a single setting or a List
 * of settings. Each recognised setting fills one field. Unrecognised entries are ignored, and a
 * later entry with the same name overwrites an earlier one.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

internal class TypeInferencerSettings
{
    public MathInfo Declarations;
    /// <summary>
    /// The defaults apply when a setting is absent: RequiredType is Object and each limit is -1.
    /// </summary>
    public MathInfo RequiredType = Predefined.TypeObject;
    public int StepLimit = -1;
    public int SettingNodeLimit = -1;
    public int TypeInferencerLoopLimit = -1;

    public TypeInferencerSettings()
    {
    }

    public TypeInferencerSettings(MathInfo settingExpr)
    {
        // A List head means each item is parsed as its own setting. Any other head is parsed as
        // one setting.
        if (settingExpr.NameID == NamesCode.List)
        {
            foreach (MathInfo termExpr in settingExpr)
            {
                ParseTypeInferencerSetting(termExpr);
            }
        }
        else
        {
            ParseTypeInferencerSetting(settingExpr);
        }
    }

    /// <summary>
    /// Each recognised name needs exactly one parameter. For the limits that parameter must be a
    /// Num with a value, cast to int. Otherwise the field keeps its current value.
    /// </summary>
    private void ParseTypeInferencerSetting(MathInfo settngExpr)
    {
        if (settngExpr.NameID == NamesTest.Declarations && settngExpr.ParameterCount == 1)
        {
            Declarations = settngExpr.Parameter(1);
        }
        else if (settngExpr.NameID == NamesTest.RequiredType && settngExpr.ParameterCount == 1)
        {
            RequiredType = settngExpr.Parameter(1);
        }
        else if (settngExpr.NameID == NamesTest.StepLimit && settngExpr.ParameterCount == 1)
        {
            MathInfo stepLimit = settngExpr.Parameter(1);
            if (stepLimit.NameID == NamesMath.Num && stepLimit.Value != null)
            {
                StepLimit = (int)stepLimit.Value.Value;
            }
        }
        else if (settngExpr.NameID == NamesTest.SettingNodeLimit && settngExpr.ParameterCount == 1)
        {
            MathInfo settingNodeLimit = settngExpr.Parameter(1);
            if (settingNodeLimit.NameID == NamesMath.Num && settingNodeLimit.Value != null)
            {
                SettingNodeLimit = (int)settingNodeLimit.Value.Value;
            }
        }
        else if (settngExpr.NameID == NamesTest.TypeInferencerLoopLimit && settngExpr.ParameterCount == 1)
        {
            MathInfo typeInferencerLoopLimit = settngExpr.Parameter(1);
            if (typeInferencerLoopLimit.NameID == NamesMath.Num && typeInferencerLoopLimit.Value != null)
            {
                TypeInferencerLoopLimit = (int)typeInferencerLoopLimit.Value.Value;
            }
        }
    }
}
