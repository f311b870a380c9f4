/*
 * Checks whether each type variable that inference marked as most general received the bound its
 * constraints give. For each such variable, it takes the original term pairs mentioning it and
 * replaces every other type variable with its solved setting. GetSubtypePair then reduces each
 * pair until the variable stands alone on the left. A variable passes if no pair reduces to such a
 * bound, or if some bound's right side equals its solved type. Failing variables are reported
 * under an "Error count" equation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    internal class ValidateMostGeneralFunction : ValidateSolutionBase
    {
        public ValidateMostGeneralFunction()
            : base(NamesCore.ValidateMostGeneral)
        {

        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(("The ValidateMostGeneral function must have one or two parameters.")));
                return null;
            }
            ITypeComparer typeComparer = context.TypeComparer;

            // Only the first argument is validated, wrapped in MathOnlyObj before inference.
            MathInfo result = exprInfo.Parameter(1);
            result = new MathInfo(new MathOnlyObj(result), typeComparer);

            return ValidateMostGeneralExpression(result, typeComparer);
        }

        protected MathInfo ValidateMostGeneralExpression(MathInfo inferenceExpr, ITypeComparer typeComparer)
        {
            TypeInferenceConfig solutionConfig = new TypeInferenceConfig();

            // Inference runs with a fresh default TypeInferenceConfig.
            TermListV45 terms = new TermListV45(inferenceExpr, typeComparer, solutionConfig);

            SymSettingList solSettings = terms.SolutionSettings.TypeSettingsAll;

            HashSet<MathInfo> mostGeneralVariables = terms.BaseSolution.MostGeneralVariables;

            HashSet<MathInfo> errorVariables = new HashSet<MathInfo>();

            foreach (MathInfo variable in mostGeneralVariables)
            {
                HashSet<MathInfo> subtypePairs = new HashSet<MathInfo>();

                foreach (TermPair pair in terms.BaseSolution.OriginalPairsList.Pairs)
                {

                    MathInfo lhs = pair.LHSType.UniqueType;
                    MathInfo rhs = pair.RHSType.UniqueType;

                    if (lhs.Contains(variable) || rhs.Contains(variable))
                    {
                        MathInfo subtypeExpr = new MathInfo(NamesCore.Subtype, MathCommon.GetParameters(lhs, rhs), null, Predefined.TypeBool, typeComparer);

                        // Every type variable except the one under test is replaced by its solved
                        // setting, so only the tested variable stays free; for T1 <: List(T2)
                        // tested on T1, T2 becomes its solution.
                        foreach (MathInfo nxt in TypeFunctions.GetTypeVariables(subtypeExpr))
                        {
                            if (!variable.IsSameAs(nxt))
                            {
                                MathInfo sym = solSettings[nxt];
                                subtypeExpr = subtypeExpr.ReplaceMatching(nxt, sym);
                            }
                        }

                        MathInfo substpair = GetSubtypePair(subtypeExpr, variable, typeComparer);
                        if (substpair != null)
                        {
                            subtypePairs.Add(substpair);
                        }
                    }
                }
                bool ok = false;
                // A variable that no pair reduces to a bound is accepted.
                if (subtypePairs.Count == 0)
                {
                    ok = true;
                }
                else
                {
                    MathInfo input = solSettings[variable];
                    foreach (MathInfo sPair in subtypePairs)
                    {
                        // A single bound whose right side equals the solved type (IsSameAs) is
                        // enough; later matches change nothing.
                        if (sPair.Parameter(2).IsSameAs(input))
                        {
                            ok = true;
                        }
                    }
                }

                if (!ok)
                {
                    errorVariables.Add(variable);
                }
            }
            return BuildResult(terms, errorVariables, typeComparer);
        }

        /// <summary>
        /// No failures gives just "Error count = 0"; otherwise Tree(Error count = n, PlainList of
        /// failing variables) in HashSet enumeration order.
        /// </summary>
        private MathInfo BuildResult(TermListV45 terms, HashSet<MathInfo> errorVariables, ITypeComparer typeComparer)
        {
            MathInfo result;
            if (errorVariables.Count == 0)
            {
                result = BuildErrorExpr(errorVariables.Count, typeComparer);
            }
            else
            {
                MathInfo varList = new MathInfo(NamesCore.PlainList, BuildParameters(errorVariables), null, Predefined.TypeObject, typeComparer);
                result = new MathInfo(NamesCore.Tree, MathCommon.GetParameters(BuildErrorExpr(errorVariables.Count, typeComparer), varList), null, Predefined.TypeObject, typeComparer);

            }
            return result;
        }

        IEnumerable<MathInfo> BuildParameters(HashSet<MathInfo> errorVariables)
        {
            foreach (MathInfo nxt in errorVariables)
            {
                yield return nxt;
            }
        }

        /// <summary>
        /// A pair already headed by the variable is returned as is. Otherwise the comparer splits
        /// the subtype relation into sub-conditions, and recursion follows the first one containing
        /// the variable; null when none does.
        /// </summary>
        private MathInfo GetSubtypePair(MathInfo pairExpression, MathInfo variable, ITypeComparer typeComparer)
        {

            if (pairExpression.Parameter(1).IsSameAs(variable))
            {
                return pairExpression;
            }

            IEnumerable<MathInfo> sublist = typeComparer.GetSubtypeConditions(pairExpression.Parameter(1), pairExpression.Parameter(2));

            foreach (MathInfo nxtPair in sublist)
            {
                MathInfo lhs = nxtPair.Parameter(1);
                MathInfo rhs = nxtPair.Parameter(2);

                if (nxtPair.Contains(variable))
                {
                    return GetSubtypePair(nxtPair, variable, typeComparer);
                }

            }
            return null;
        }
    }
}
