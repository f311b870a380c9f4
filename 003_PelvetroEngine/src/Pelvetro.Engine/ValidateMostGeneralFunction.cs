/*
 * Checks whether each most-general type variable found by type inference agrees with the solved
 * type settings, and reports the ones that do not. Execute wraps the first argument and hands it
 * to ValidateMostGeneralExpression, which rebuilds the term list. Each original term pair that
 * mentions a most-general variable is rewritten so only that variable stays free, and
 * GetSubtypePair reduces it to a subtype with the variable on the left. The result is an "Error
 * count" equality, joined in a Tree with the failing variables when there are any.
 */
namespace Pelvetro.Engine;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Function to validate the type solution.
/// This function is used to validate the most-general solution.
/// </summary>
internal class ValidateMostGeneralFunction
    : ValidateSolutionBase
{
    public ValidateMostGeneralFunction() : base(NamesCore.ValidateMostGeneral) { }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
        {
            context.AddError(new ErrorMessage("The ValidateMostGeneral function must have one or two parameters."));
            return null;
        }

        ITypeComparer typeComparer = context.TypeComparer;
        // A second argument passes the count check but is not read; only the first argument is
        // validated.
        return ValidateMostGeneralExpression(new MathInfo(new MathOnlyObj(exprInfo.Parameter(1)), typeComparer), typeComparer);
    }

    protected static MathInfo ValidateMostGeneralExpression(MathInfo inferenceExpr, ITypeComparer typeComparer)
    {
        TypeInferenceConfig inferenceConfig = new TypeInferenceConfig();
        TermListV45 terms = new TermListV45(inferenceExpr, typeComparer, inferenceConfig);
        SymSettingList solution = terms.SolutionSettings.TypeSettingsAll;
        HashSet<MathInfo> mostGeneralVariables = terms.BaseSolution.MostGeneralVariables;
        HashSet<MathInfo> errorVariables = new HashSet<MathInfo>();
        foreach (MathInfo nxtMostGeneralVar in mostGeneralVariables)
        {
            HashSet<MathInfo> subtypePairs = new HashSet<MathInfo>();
            foreach (TermPair nxtPair in terms.BaseSolution.OriginalPairsList.Pairs)
            {
                MathInfo lhs = nxtPair.LHSType.UniqueType;
                MathInfo rhs = nxtPair.RHSType.UniqueType;
                if (lhs.Contains(nxtMostGeneralVar) || rhs.Contains(nxtMostGeneralVar))
                {
                    // The pair is rebuilt as a boolean Subtype expression so its type variables
                    // can be listed and replaced as one expression.
                    MathInfo subExpr = new MathInfo(NamesCore.Subtype, new MathInfo[2] { lhs, rhs }, null, Predefined.TypeBool, typeComparer);
                    IEnumerable<MathInfo> typeVars = TypeFunctions.GetTypeVariables(subExpr);
                    foreach (MathInfo typeVar in typeVars)
                    {
                        // Every type variable other than the one under test is replaced by its
                        // solved value; e.g. in Subtype(List(T), U) checked for T, U becomes its
                        // setting and T stays free.
                        if (!nxtMostGeneralVar.IsSameAs(typeVar))
                        {
                            MathInfo replace = solution[typeVar];
                            subExpr = subExpr.ReplaceMatching(typeVar, replace);
                        }
                    }

                    MathInfo subtypePair = GetSubtypePair(subExpr, nxtMostGeneralVar, typeComparer);
                    if (subtypePair != null)
                    {
                        subtypePairs.Add(subtypePair);
                    }
                }
            }

            // A variable passes when none of its pairs reduce to a subtype with it on the left, or
            // when at least one reduced pair's right side matches its solved value. For example, T
            // <: Integer with T solved as Integer passes, while T solved as Object fails.
            bool validMostGeneral = false;
            if (subtypePairs.Count == 0)
            {
                validMostGeneral = true;
            }
            else
            {
                MathInfo pairDef = solution[nxtMostGeneralVar];
                foreach (MathInfo nxtPair in subtypePairs)
                {
                    if (nxtPair.Parameter(2).IsSameAs(pairDef))
                    {
                        validMostGeneral = true;
                    }
                }
            }

            if (!validMostGeneral)
            {
                errorVariables.Add(nxtMostGeneralVar);
            }
        }

        MathInfo result = BuildResult(terms, errorVariables, typeComparer);

        return result;
    }

    /// <summary>
    /// Build the result of type solution validation.
    /// </summary>
    private static MathInfo BuildResult(
        TermListV45 terms,
        HashSet<MathInfo> errorVariables,
        ITypeComparer typeComparer)
    {
        MathInfo result;
        // With no failures the result is just Error count = 0; otherwise the count is joined in a
        // Tree with a PlainList of the failing variables.
        if (errorVariables.Count == 0)
        {
            result = ValidateSolutionBase.BuildErrorExpr(errorVariables.Count, typeComparer);
        }
        else
        {
            MathInfo errorList = new MathInfo(NamesCore.PlainList, BuildParameters(errorVariables), null, Predefined.TypeObject, typeComparer);
            result = new MathInfo(NamesCore.Tree, MathCommon.GetParameters(ValidateSolutionBase.BuildErrorExpr(errorVariables.Count, typeComparer), errorList), null, Predefined.TypeObject, typeComparer);
        }

        return result;
    }

    /// <summary>
    /// Builds the list of error variables.
    /// </summary>
    private static IEnumerable<MathInfo> BuildParameters(
        HashSet<MathInfo> errorVariables)
    {
        foreach (MathInfo nxt in errorVariables)
        {
            yield return nxt;
        }
    }

    /// <summary>
    /// Get the expression with the type variable on the left.
    /// </summary>
    private static MathInfo GetSubtypePair(MathInfo pairExpression, MathInfo variable, ITypeComparer typeComparer)
    {
        if (pairExpression.Parameter(1).IsSameAs(variable))
        {
            return pairExpression;
        }

        // When the variable is not directly on the left, the comparer breaks the subtype into
        // conditions. The first condition that mentions the variable is searched recursively and
        // decides the outcome, even if that search returns null.
        IEnumerable<MathInfo> conds = typeComparer.GetSubtypeConditions(pairExpression.Parameter(1), pairExpression.Parameter(2));
        foreach (MathInfo cond in conds)
        {
            MathInfo lhs = cond.Parameter(1);
            MathInfo rhs = cond.Parameter(2);
            if (cond.Contains(variable))
            {
                return GetSubtypePair(cond, variable, typeComparer);
            }
        }

        return null;
    }
}
