/*
 * Parses the optional settings argument of the type inference test functions into public fields
 * that GetTermList reads. The argument may be a single setting or a List of settings.
 */
using MathCommon;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class TypeInferencerSettings
    {
        /// <summary>
        /// Defaults are Object as the required type, no declarations, and -1 for each limit,
        /// meaning unset.
        /// </summary>
        public MathInfo RequiredType = Predefined.TypeObject;
        public MathInfo Declarations;
        public int StepLimit = -1;
        public int SettingNodeLimit = -1;
        public int TypeInferencerLoopLimit = -1;

        public TypeInferencerSettings()
        {
        }

        /// <summary>
        /// Settings are applied in order, so a later duplicate overwrites an earlier one. For
        /// List(StepLimit(50), StepLimit(20)), StepLimit ends as 20.
        /// </summary>
        public TypeInferencerSettings(MathInfo settingExpr)
        {
            if (settingExpr.NameID == NamesCode.List)
            {
                foreach (MathInfo p in settingExpr)
                {
                    ParseTypeInferencerSetting(p);
                }
            }
            else
                ParseTypeInferencerSetting(settingExpr);
        }

        /// <summary>
        /// Recognises Declarations, RequiredType, StepLimit, SettingNodeLimit and
        /// TypeInferencerLoopLimit, each only with exactly one parameter. Anything else, or a limit
        /// whose argument is not a Num with a value, is ignored without an error and leaves the
        /// field unchanged.
        /// </summary>
        private void ParseTypeInferencerSetting(MathInfo settngExpr)
        {
            if (settngExpr.NameID == NamesTest.Declarations && settngExpr.ParameterCount == 1)
            {
                Declarations = settngExpr.Parameter(1);
                return;
            }

            if (settngExpr.NameID == NamesTest.RequiredType && settngExpr.ParameterCount == 1)
            {
                RequiredType = settngExpr.Parameter(1);
                return;
            }

            if (settngExpr.NameID == NamesTest.StepLimit && settngExpr.ParameterCount == 1)
            {
                MathInfo typeInferenceParam = settngExpr.Parameter(1);
                if (typeInferenceParam.NameID == NamesMath.Num && typeInferenceParam.Value != null)
                {
                    // The value is cast to int. GetTermList later treats a StepLimit of 0 or less
                    // as no limit.
                    StepLimit = (int)typeInferenceParam.Value.Value;
                    return;
                }
            }
            else if (settngExpr.NameID == NamesTest.SettingNodeLimit && settngExpr.ParameterCount == 1)
            {
                MathInfo settingNodeLimit = settngExpr.Parameter(1);
                if (settingNodeLimit.NameID == NamesMath.Num && settingNodeLimit.Value != null)
                {
                    SettingNodeLimit = (int)settingNodeLimit.Value.Value;
                    return;
                }
            }
            else if (settngExpr.NameID == NamesTest.TypeInferencerLoopLimit && settngExpr.ParameterCount == 1)
            {
                MathInfo typeInferencerLoopLimit = settngExpr.Parameter(1);
                if (typeInferencerLoopLimit.NameID == NamesMath.Num && typeInferencerLoopLimit.Value != null)
                {
                    TypeInferencerLoopLimit = (int)typeInferencerLoopLimit.Value.Value;
                    return;
                }
            }
        }
    }
}
