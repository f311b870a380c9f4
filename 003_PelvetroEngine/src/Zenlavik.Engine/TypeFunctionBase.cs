/*
 * Shared base for the type inference test functions. It sets their group, sets IsCached to false,
 * and builds a term list from a call. The call's first argument is the expression and its optional
 * second argument holds TypeInferencerSettings. The processing field, set by each subclass, goes
 * into the config and chooses which inference work is requested.
 */
using MathCommon;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    abstract class TypeFunctionBase : FunctionBase
    {
        protected TypeInferenceProcessing processing;

        protected TypeFunctionBase(int nameId)
            : base(nameId)
        {
            Group = InternalFunctionGroup.TypeInferenceTest;
            IsCached = false;
        }

        protected TermListV45 GetTermList(MathInfo exprInfo, ITypeComparer typeComparer)
        {
            TypeInferencerSettings settings;
            if (exprInfo.ParameterCount == 2)
                settings = new TypeInferencerSettings(exprInfo.Parameter(2));
            else
                settings = new TypeInferencerSettings();

            var config = new TypeInferenceConfig(settings.RequiredType, processing);
            // Only a positive StepLimit overrides the config's step limit. The -1 default and 0
            // leave the limit untouched.
            if (settings.StepLimit > 0)
                config.Limits.DoneStepIndex = settings.StepLimit;
            MathInfo expr = exprInfo.Parameter(1);
            // A fully typed expression has its types cleared before inference. If any node is
            // typed None, the types that are present are kept.
            if (!HasUnknownTypes(expr))
                expr = expr.ClearTypes();
            TermListV45 terms = new TermListV45(expr, typeComparer, config);

            return terms;
        }

        /// <summary>
        /// Same setup as GetTermList, but builds a TermListV44 using the context's comparer.
        /// </summary>
        protected TermListV44 GetTermListOld(MathInfo exprInfo, MathContext context)
        {
            TypeInferencerSettings settings;
            if (exprInfo.ParameterCount == 2)
                settings = new TypeInferencerSettings(exprInfo.Parameter(2));
            else
                settings = new TypeInferencerSettings();

            var config = new TypeInferenceConfig(settings.RequiredType, processing);
            if (settings.StepLimit > 0)
                config.Limits.DoneStepIndex = settings.StepLimit;
            MathInfo expr = exprInfo.Parameter(1);
            if (!HasUnknownTypes(expr))
                expr = expr.ClearTypes();
            TermListV44 terms2 = new TermListV44(expr, context.TypeComparer, config);

            return terms2;
        }

        /// <summary>
        /// Depth-first search that returns true at the first node, root or descendant, whose type
        /// is None.
        /// </summary>
        protected static bool HasUnknownTypes(MathInfo expr)
        {
            // simple test
            if (expr.ExpressionType.IsSameAs(Predefined.TypeNone))
                return true;

            foreach (var p in expr.Parameters)
            {
                if (HasUnknownTypes(p))
                    return true;
            }

            return false;
        }

        protected static MathInfo ToSymEqualitySettingList(IEnumerable<MathInfo> eqSettings, ITypeComparer typeComparer)
        {
            var eqSettingInfo = new MathInfo(NamesCore.PlainList, eqSettings, null, Predefined.TypeVoid, typeComparer);
            // Empty settings give null, and a single setting is unwrapped. Otherwise the result is
            // a Tree headed by an "Equality settings:" label node.
            if (eqSettingInfo.ParameterCount > 0)
            {
                if (eqSettingInfo.ParameterCount == 1)
                    eqSettingInfo = eqSettingInfo.Parameter(1);

                MathInfo eqSettingInfoName = new MathInfo(MathCommon.NameList.RegisterName("Equality settings:", "Local"), null, null, Predefined.TypeObject, typeComparer);
                return new MathInfo(NamesCore.Tree, MathCommon.GetParameters(eqSettingInfoName, eqSettingInfo), null, Predefined.TypeObject, typeComparer);
            }

            return null;
        }
    }
}
