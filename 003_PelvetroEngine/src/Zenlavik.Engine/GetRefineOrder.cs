/*
 * Implements term-pair refinement functions that run type inference on a term list and return the
 * refined solution as a symbolic list. Each Execute checks the parameter count, logging an error
 * and returning null on a mismatch. It acts only when the expression's name id is
 * NamesCode.MatchParameters, then builds a term list and flattens its base solution through
 * GetList into the pairs, an equality-setting entry and an instance entry. A one-element result is
 * returned as that element itself. GetRefineOrderFunction and the numbered variants change only
 * the name id, processing mode and error name, while the partial family stops refinement at a step
 * count read from the second parameter.
 */
using MathCommon;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    internal class GetRefinedTermPairsFunction : TypeFunctionBase
    {
        /// <summary>
        /// Name used in error messages; only the parameterless constructors assign it.
        /// </summary>
        protected string functionName;

        public GetRefinedTermPairsFunction()
            : base(NamesCore.GetRefinedTermPairs)
        {
            // Refinement mode stored in the inherited processing field.
            processing = TypeInferenceProcessing.RefineTermPairs;
            functionName = "GetRefinedTermPairs";
        }

        public GetRefinedTermPairsFunction(int nameId)
            : base(nameId)
        {
            // Default mode for subclasses built through this overload. GetRefineOrderFunction and
            // the numbered variants overwrite it in their own constructors, and
            // GetRefinedTermPairsWithDeclarations sets the same value again.
            processing = TypeInferenceProcessing.RefineTermPairs;
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, MathCommon.DetailBuilder details)
        {
            // Only one or two parameters are accepted; any other count, zero included, logs an
            // error and yields null.
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(string.Format("The " + functionName + " function must have one or two parameters.")));
                return null;
            }

            // Any other name id falls through to a null result without adding an error.
            if (exprInfo.NameID == NamesCode.MatchParameters)
            {
                // The expression is wrapped in a MathOnlyObj inside a new MathInfo before the term
                // list is built from it.
                exprInfo = new MathInfo(new MathOnlyObj(exprInfo), context.TypeComparer);

                TermListV45 terms = GetTermList(exprInfo, context.TypeComparer);
                MathInfo result = new MathInfo(NamesCore.PlainList, GetList(terms.BaseSolution, context.TypeComparer), null, Predefined.TypeVoid, context.TypeComparer);
                // If the flattened solution has no pairs and no equality settings but does have an
                // instance list, there is one element, and it is returned bare rather than as a
                // one-item list. Zero or several elements stay a PlainList.
                if (result.ParameterCount == 1)
                    result = result.Parameter(1);

                return result;
            }

            return null;
        }

        private bool ShowPair(TermPair pair, Dictionary<MathInfo, MathInfo> settings)
        {
            var dotVariable = GetVariableList(pair).FirstOrDefault(typeVar => TypeVariableProvider.IsDotVVariable(typeVar) || TypeVariableProvider.IsDotUVariable(typeVar));
            if (dotVariable == null)
                return true;

            foreach (var var in GetVariableList(pair))
            {
                if (!settings.ContainsKey(var) && !TypeVariableProvider.IsDotGVariable(var))
                    return true;
            }

            return false;
        }

        private IEnumerable<MathInfo> GetVariableList(TermPair pair)
        {
            foreach (var t in TypeFunctions.GetTypeVariables(pair.LHSType.UniqueType))
                yield return t;

            foreach (var t in TypeFunctions.GetTypeVariables(pair.RHSType.UniqueType))
                yield return t;
        }

        /// <summary>
        /// Lazy iterator that first yields one symbol per pair, in pair order. It then yields the
        /// equality-setting list and the instance list, skipping each one when its conversion
        /// returns null. For example, two pairs plus only an instance list give three elements.
        /// </summary>
        protected IEnumerable<MathInfo> GetList(TypeVariableSolutionV45 terms, ITypeComparer typeComparer)
        {
            foreach (TermPair pair in terms.Pairs)
                yield return pair.ToSym(typeComparer);

            MathInfo eqSettingInfo = TypeFunctionBase.ToSymEqualitySettingList(terms.EqualitySettingList(typeComparer), typeComparer);
            if (eqSettingInfo != null)
                yield return eqSettingInfo;

            MathInfo instInfo = terms.ToSymInstanceList(typeComparer);
            if (instInfo != null)
                yield return instInfo;
        }
    }

    // variant GetRefinedTermPairs that has declarations
    internal class GetRefinedTermPairsWithDeclarations : GetRefinedTermPairsFunction
    {
        public GetRefinedTermPairsWithDeclarations()
            : base(NamesCore.GetRefinedTermPairsWithDeclarations)
        {
            processing = TypeInferenceProcessing.RefineTermPairs;
            functionName = "GetRefinedTermPairsWithDeclarations";
        }

        /// <summary>
        /// Same flow as the base Execute, except that exactly two parameters are required.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, MathCommon.DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(string.Format("The " + functionName + " function must have two parameters.")));
                return null;
            }

            if (exprInfo.NameID == NamesCode.MatchParameters)
            {
                exprInfo = new MathInfo(new MathOnlyObj(exprInfo), context.TypeComparer);

                TermListV45 terms = GetTermList(exprInfo, context.TypeComparer);
                MathInfo result = new MathInfo(NamesCore.PlainList, GetList(terms.BaseSolution, context.TypeComparer), null, Predefined.TypeVoid, context.TypeComparer);
                if (result.ParameterCount == 1)
                    result = result.Parameter(1);

                return result;
            }

            return null;
        }
    }


    // variant GetRefinedTermPairs that invokes RefinementOrder
    internal class GetRefineOrderFunction : GetRefinedTermPairsFunction
    {
        public GetRefineOrderFunction()
            : base(NamesCore.GetRefineOrder)
        {
            // RefineOrder mode. Execute and GetList are inherited unchanged, so only the mode
            // differs from the base function.
            processing = TypeInferenceProcessing.RefineOrder;
            functionName = "GetRefineOrder";
        }
    }

    // variant GetRefinedTermPairs that invokes RefineTermPairs2
    internal class GetRefinedTermPairs2Function : GetRefinedTermPairsFunction
    {
        public GetRefinedTermPairs2Function()
            : base(NamesCore.GetRefinedTermPairs2)
        {
            // RefineTermPairs2 mode; Execute is inherited unchanged.
            processing = TypeInferenceProcessing.RefineTermPairs2;
            functionName = "GetRefinedTermPairs2";
        }
    }

    // variant GetRefinedTermPairs that invokes RefineTermPairs3
    internal class GetRefinedTermPairs3Function : GetRefinedTermPairsFunction
    {
        public GetRefinedTermPairs3Function()
            : base(NamesCore.GetRefinedTermPairs3)
        {
            // RefineTermPairs3 mode; Execute is inherited unchanged.
            processing = TypeInferenceProcessing.RefineTermPairs3;
            functionName = "GetRefinedTermPairs3";
        }
    }

    /// <summary>
    /// Runs refinement for a bounded number of steps and returns the resulting solution, or null
    /// when the bound was hit.
    /// </summary>
    internal class GetRefinedTermPairsPartialFunction : TypeFunctionBase
    {
        protected string functionName;

        public GetRefinedTermPairsPartialFunction()
            : base(NamesCore.GetRefinedTermPairsPartial)
        {
            functionName = "GetRefinedTermPairsPartial";
        }

        public GetRefinedTermPairsPartialFunction(int nameId)
            : base(nameId)
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, MathCommon.DetailBuilder details)
        {
            // Two or three parameters are accepted, and the second one carries the step count that
            // ExecutePartial reads.
            if (exprInfo.ParameterCount != 2 && exprInfo.ParameterCount != 3)
            {
                context.AddError(new ErrorMessage(string.Format("The {0} function must have two or three parameters.", functionName)));
                return null;
            }

            // Non-MatchParameters calls return null without an error.
            if (exprInfo.NameID != NamesCode.MatchParameters)
                return null;

            return ExecutePartial(exprInfo, context);
        }

        protected MathInfo ExecutePartial(MathInfo exprInfo, MathContext context)
        {
            // The step count is taken from the second parameter's value by a cast to int.
            int steps = (int)exprInfo.Parameter(2).Value.Value;

            // A dedicated config in RefineTermPairsPartial mode is built here so the step limit
            // can be attached to it and handed to GetTermList.
            var config = new TypeInferenceConfig(Predefined.TypeObject, TypeInferenceProcessing.RefineTermPairsPartial);

            // DoneStepIndex bounds the refinement run; after GetTermList returns, HitLimit on the
            // same Limits object is checked.
            config.Limits.DoneStepIndex = steps;

            TermListV45 terms = GetTermList(exprInfo, context, config);
            TypeVariableSolutionV45 soln = terms.BaseSolution;
            // No base solution means no result.
            if (soln == null)
                return null;

            // A run that hit the step limit returns null instead of a list.
            if (config.Limits.HitLimit)
                return null;

            MathInfo result = new MathInfo(NamesCore.PlainList, GetList(soln, context.TypeComparer), null, Predefined.TypeVoid, context.TypeComparer);
            // A single-element list is unwrapped to that element, as in
            // GetRefinedTermPairsFunction.
            if (result.ParameterCount == 1)
                result = result.Parameter(1);

            return result;
        }

        /// <summary>
        /// Same flattening as in GetRefinedTermPairsFunction: the pairs first, then equality
        /// settings, then instances, with each optional part omitted when its conversion returns
        /// null.
        /// </summary>
        protected IEnumerable<MathInfo> GetList(TypeVariableSolutionV45 terms, ITypeComparer typeComparer)
        {
            foreach (TermPair pair in terms.Pairs)
                yield return pair.ToSym(typeComparer);

            MathInfo eqSettingInfo = TypeFunctionBase.ToSymEqualitySettingList(terms.EqualitySettingList(typeComparer), typeComparer);
            if (eqSettingInfo != null)
                yield return eqSettingInfo;

            MathInfo instInfo = terms.ToSymInstanceList(typeComparer);
            if (instInfo != null)
                yield return instInfo;
        }
    }

    // variant GetRefinedTermPairsPartial that has declarations
    internal class GetRefinedTermPairsPartialWithDeclarationsFunction : GetRefinedTermPairsPartialFunction
    {
        public GetRefinedTermPairsPartialWithDeclarationsFunction()
            : base(NamesCore.GetRefinedTermPairsPartialWithDeclarations)
        {
            functionName="GetRefinedTermPairsPartialWithDeclarations";
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, MathCommon.DetailBuilder details)
        {
            // Exactly three parameters are required; the step count is still read from the second
            // one by ExecutePartial.
            if (exprInfo.ParameterCount != 3)
            {
                context.AddError(new ErrorMessage(string.Format("The {0} function must have three parameters.", functionName)));
                return null;
            }

            if (exprInfo.NameID != NamesCode.MatchParameters)
                return null;

            return ExecutePartial(exprInfo, context);
        }
    }
}
