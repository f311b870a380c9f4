/*
 * Shared base for test functions that run one refinement step over a term-pair expression and
 * return the pairs only when that step did something.
 */
using System;
namespace Zenlavik.Engine
{
    internal abstract class TermPairsRefineBase : FunctionBase
    {
        protected TypeVariableFunction whichFunction;

        public TermPairsRefineBase(int nameId) : base(nameId)
        {
        }

        /// <summary>
        /// Used only for error messages. Any whichFunction outside the three handled values throws
        /// InvalidOperationException, so subclasses must set one of them in their constructor.
        /// </summary>
        protected string FunctionName()
        {
            switch (whichFunction)
            {
                case TypeVariableFunction.RefineCompoundPairs:
                    return "TermPairsRefineCompoundPairs";
                case TypeVariableFunction.RemoveUnneededPairs:
                    return "TermPairsRemoveInvalidPairs";
                case TypeVariableFunction.RefineTypeUnionOrIntersectionPairs:
                    return "TermPairsRefineTypeUnionOrIntersectionPairs";
                default:
                    throw new InvalidOperationException();
            }
        }

        public override MathInfo
        Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage($"The {FunctionName()} function must have one parameter."));
                return null;
            }

            var termPairs = new TermPairs(exprInfo.Parameter(1), context.TypeComparer);
            var typeInferenceConfig = new TypeInferenceConfig();

            // The step index is read before the run, so a result is returned only if the selected
            // function advanced it; otherwise Execute returns null rather than an unchanged copy.
            var oldStep = typeInferenceConfig.Limits.CurrentStepIndex;
            termPairs.ExecuteTestFunction(whichFunction, typeInferenceConfig, context.TypeComparer);

            MathInfo result = null;
            if (typeInferenceConfig.Limits.CurrentStepIndex > oldStep)
            {
                result = termPairs.ToSym(context.TypeComparer);
            }

            return result;
        }
    }
}
