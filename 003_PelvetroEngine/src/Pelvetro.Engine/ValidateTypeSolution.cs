/*
 * Validates a solved type assignment against the original term pairs and reports how many pairs
 * fail. ValidateExpression builds the term list, overrides the solution settings with the types
 * inferred for type-variable expressions, and collects every List in the solution values as a set
 * of alternatives. When those lists hold no unions, intersections or directly nested lists,
 * BuildResult tries each alternative and uses CalculateMinimumErrorCount to search the remaining
 * lists for the fewest failing pairs. Otherwise an error is added and null is returned. Failing
 * pairs come from BuildInvalidPairsList, and each count is reported as an "Error count" equality.
 */
using System.Linq;

namespace Pelvetro.Engine;

internal abstract class ValidateSolutionBase
    : GetTypeBase
{
    public ValidateSolutionBase(int nameId)
        : base(nameId)
    {
    }

    protected MathInfo ValidateExpression(MathInfo exprInfo, ITypeComparer typeComparer, MathContext context)
    {
        TermListV45 terms = GetTermList(exprInfo, typeComparer);
        MathInfo expr = terms.Expr;
        // Maps expression IDs to their type variable; it is filled by a recursive walk over the
        // expression tree.
        System.Collections.Generic.Dictionary<int, MathInfo> varList = new System.Collections.Generic.Dictionary<int, MathInfo>();
        BuildVarList(expr, terms, varList);

        SymSettingList knownTypes = new SymSettingList(true);
        // Each result type keyed by an expression ID that carries a type variable sets that
        // variable; when several expressions share one variable, the first key enumerated wins
        // because later ones are skipped.
        foreach (int n in terms.Solution.ResultTypes.Keys)
        {
            TypeResult r = terms.Solution.ResultTypes[n];
            if (varList.TryGetValue(n, out MathInfo v))
            {
                MathInfo nxt = v;
                if (!knownTypes.ContainsKey(nxt))
                {
                    knownTypes.Add(nxt, r.Type);
                }
            }
        }

        // Each DotTypeNLookup entry is applied to the known types through MakeSettingReplacements,
        // passing the value before the key.
        foreach (MathInfo key in terms.DotTypeNLookup.Keys)
        {
            MathInfo value = terms.DotTypeNLookup[key];
            knownTypes.MakeSettingReplacements(value, key, typeComparer);
        }

        // The solution is built from all type settings, and the inferred known types then
        // overwrite any matching entries.
        SymSettingList solution = new SymSettingList(terms.SolutionSettings.TypeSettingsAll);
        foreach (MathInfo v in knownTypes.Keys)
        {
            MathInfo typevar = knownTypes[v];
            solution[v] = typevar;
        }

        // Collecting into a HashSet drops repeated list expressions so each is tried once.
        System.Collections.Generic.HashSet<MathInfo> typeListExpressions = new System.Collections.Generic.HashSet<MathInfo>(GetLists(solution));

        MathInfo result = null;
        if (ValidateTypeLists(typeListExpressions))
        {
            result = BuildResult(terms, solution, typeListExpressions, typeComparer);
        }
        else
        {
            context.AddError(new ErrorMessage("Invalid list of expressions"));
        }

        return result;
    }

    /// <summary>
    /// Build the result of type solution validation.
    /// </summary>
    private static MathInfo BuildResult(
        TermListV45 terms,
        SymSettingList solution,
        System.Collections.Generic.HashSet<MathInfo> typeListExpressions,
        ITypeComparer typeComparer)
    {
        // Pairs whose left side is a ResultType are left out of every error count.
        System.Collections.Generic.List<MathInfo> originalTermPairs =
            BuildTermPairExpressions(terms.BaseSolution.OriginalPairsList, typeComparer);

        System.Collections.Generic.List<System.Tuple<MathInfo, MathInfo, MathInfo>> results =
            new System.Collections.Generic.List<System.Tuple<MathInfo, MathInfo, MathInfo>>();

        foreach (MathInfo nxtListVar in typeListExpressions)
        {
            // Each parameter of a list is one alternative. It is substituted into a new
            // SymSettingList built from the solution, and the other lists are then searched for
            // the lowest count.
            foreach (MathInfo nxtList in nxtListVar.Parameters)
            {
                SymSettingList setAsList = new SymSettingList(solution);
                setAsList.MakeSettingReplacements(nxtListVar, nxtList, typeComparer);
                MathInfo typeListResult = CalculateMinimumErrorCount(typeListExpressions.Where(v => v != nxtListVar),
                    originalTermPairs, setAsList, typeComparer);

                // An alternative is reported only when its list is a key in DotTypeNLookup, which
                // supplies the expression shown on the left of the reported equality.
                if (terms.DotTypeNLookup.TryGetValue(nxtListVar, out MathInfo exprInfo))
                {
                    System.Tuple<MathInfo, MathInfo, MathInfo> tuple = new System.Tuple<MathInfo, MathInfo, MathInfo>(exprInfo, nxtList, typeListResult);
                    results.Add(tuple);
                }
            }
        }

        MathInfo result;
        if (results.Count == 0)
        {
            // With no reported alternatives, the solution is checked as it stands. The count is
            // taken from the PlainList before a single entry is unwrapped, since the unwrapped
            // pair would report its own two parameters instead.
            MathInfo typePairResult = CalculateMinimumErrorCount(null, originalTermPairs, solution, typeComparer);
            MathInfo errorInfo = BuildErrorExpr(typePairResult.ParameterCount, typeComparer);
            if (typePairResult.ParameterCount == 1)
            {
                typePairResult = typePairResult.Parameter(1);
            }

            // An empty failing list leaves just the Error count = 0 equality; otherwise the count
            // and the failures are joined in a Tree.
            if (typePairResult.ParameterCount == 0)
            {
                result = errorInfo;
            }
            else
            {
                result = new MathInfo(NamesCore.Tree, new MathInfo[2] { errorInfo, typePairResult }, null, Predefined.TypeObject, typeComparer);
            }
        }
        else
        {
            // Each group is one Tree of an error count and its alternatives, ordered from fewest
            // errors upward; a single group is unwrapped.
            result = new MathInfo(NamesCore.PlainList, BuildParameters(results, typeComparer), null, Predefined.TypeObject, typeComparer);
            if (result.ParameterCount == 1)
            {
                result = result.Parameter(1);
            }
        }

        return result;
    }


    /// <summary>
    /// Build the dictionary of variables.
    /// </summary>
    protected static void BuildVarList(MathInfo exprInfo, TermListV45 terms, System.Collections.Generic.Dictionary<int, MathInfo> result)
    {
        // Uses the unique defined result type of each node. IDs must be unique across the tree,
        // since Dictionary.Add throws on a repeated key.
        MathInfo exprType = terms.Get(exprInfo).DefinedTypes.ResultType.UniqueType;
        if (exprType.IsTypeVariable)
        {
            result.Add(exprInfo.ID, exprType);
        }

        foreach (MathInfo nxt in exprInfo.Parameters)
        {
            BuildVarList(nxt, terms, result);
        }
    }

    /// <summary>
    /// Validates the type lists to ensure they contain no unions, intersections or nested lists.
    /// </summary>
    private static bool ValidateTypeLists(System.Collections.Generic.HashSet<MathInfo> typeListExpressions)
    {
        // A list is rejected if it mentions a union or an intersection anywhere, or if any direct
        // element is itself a List; one bad list fails the whole set.
        foreach (MathInfo nxtList in typeListExpressions)
        {
            if (!ValidateExpr(nxtList))
            {
                return false;
            }

            if (nxtList.NameID == NamesCode.List)
            {
                foreach (MathInfo v in nxtList)
                {
                    if (v.NameID == NamesCode.List)
                    {
                        return false;
                    }
                    else
                    {
                        if (!ValidateExpr(v))
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Helper function to validate the type list expression.
    /// </summary>
    private static bool ValidateExpr(MathInfo nxtList)
    {
        if (nxtList.Contains(NamesCore.TypeUnion))
        {
            return false;
        }

        if (nxtList.Contains(NamesCore.TypeIntersection))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets all the lists in the solution values.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<MathInfo> GetLists(SymSettingList solution)
    {
        foreach (MathInfo nxt in solution.Values)
        {
            foreach (MathInfo n in GetExprLists(nxt))
            {
                yield return n;
            }
        }
    }

    /// <summary>
    /// Gets all the lists in the expression.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<MathInfo> GetExprLists(MathInfo expr)
    {
        // The search stops at the first List on each branch, so lists nested inside a list are not
        // returned separately.
        if (expr.NameID == NamesCode.List)
        {
            yield return expr;
        }
        else
        {
            foreach (MathInfo nxt in expr.Parameters)
            {
                foreach (MathInfo n in GetExprLists(nxt))
                {
                    yield return n;
                }
            }
        }
    }

    /// <summary>
    /// Builds the expressions for each type pair in the list.
    /// </summary>
    private static System.Collections.Generic.List<MathInfo> BuildTermPairExpressions(TermPairs originalTermPairs, ITypeComparer typeComparer)
    {
        System.Collections.Generic.List<MathInfo> result = new System.Collections.Generic.List<MathInfo>();
        foreach (TermPair pair in originalTermPairs.Pairs)
        {
            if (pair.LHSType.UniqueType.NameID != NamesCore.ResultType)
            {
                result.Add(pair.ToSym(typeComparer));
            }
        }

        return result;
    }

    /// <summary>
    /// Builds the list of results expression.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<MathInfo> BuildParameters(
        System.Collections.Generic.List<System.Tuple<MathInfo, MathInfo, MathInfo>> results,
        ITypeComparer typeComparer)
    {
        while (results.Count > 0)
        {
            // Repeatedly takes the lowest remaining error count, yields one group for it, then
            // removes that group from the caller's list. For example, counts 0, 2, 0 give a group
            // of two alternatives with count 0, followed by one with count 2. The passed list is
            // emptied as the sequence is consumed.
            int minErrCount = results.Min(t => t.Item3.ParameterCount);
            System.Collections.Generic.IEnumerable<MathInfo> subResults = results.Where(r => r.Item3.ParameterCount == minErrCount)
                .Select(r => BuildInstanceExpr(r, typeComparer));
            MathInfo subResultsList = new MathInfo(NamesCore.PlainList, subResults, null, Predefined.TypeObject, typeComparer);
            if (subResultsList.ParameterCount == 1)
            {
                subResultsList = subResultsList.Parameter(1);
            }

            var nxt = new MathInfo(NamesCore.Tree, new MathInfo[2] { BuildErrorExpr(minErrCount, typeComparer), subResultsList }, null, Predefined.TypeObject, typeComparer);
            yield return nxt;

            results.RemoveAll(r => r.Item3.ParameterCount == minErrCount);
        }
    }

    /// <summary>
    /// Builds an equal expression based on the given parameters, and adds the mismatched type pairs list.
    /// </summary>
    private static MathInfo BuildInstanceExpr(System.Tuple<MathInfo, MathInfo, MathInfo> r, ITypeComparer typeComparer)
    {
        // The reported equality pairs the looked-up expression with the chosen alternative; a
        // single failing pair is unwrapped before being attached in a Tree.
        var eq = new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(r.Item1, r.Item2), null, Predefined.TypeBool, typeComparer);
        if (r.Item3.ParameterCount == 0)
        {
            return eq;
        }

        MathInfo paramList = r.Item3;
        if (r.Item3.ParameterCount == 1)
        {
            paramList = r.Item3.Parameter(1);
        }

        var nxt = new MathInfo(NamesCore.Tree, MathCommon.GetParameters(eq, paramList), null, Predefined.TypeObject, typeComparer);
        return nxt;
    }

    /// <summary>
    /// Builds an error expression.
    /// </summary>
    protected static MathInfo BuildErrorExpr(int minErrCount, ITypeComparer typeComparer)
    {
        // The "Error count" name is registered under the Local group each time a count expression
        // is built.
        var cnt = new MathInfo(MathCommon.NameList.RegisterName("Error count", "Local"), null, null, Predefined.TypeObject, typeComparer);
        MathInfo count = MathCommon.NewNumber(minErrCount, typeComparer);

        var nxt = new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(cnt, count), null, Predefined.TypeBool, typeComparer);
        return nxt;
    }

    /// <summary>
    /// Calculate the minimum unmatched pairs count.
    /// </summary>
    private static MathInfo CalculateMinimumErrorCount(
        System.Collections.Generic.IEnumerable<MathInfo> typeListVariables,
        System.Collections.Generic.List<MathInfo> originalTermPairs,
        SymSettingList solution,
        ITypeComparer typeComparer)
    {
        // Recurses over the list variables one at a time, trying every alternative of the first
        // and passing on the rest. The number of pair validations is therefore the product of the
        // alternative counts; e.g. lists with 2 and 3 alternatives give 6. The strict comparison
        // keeps the first alternative on a tie, and a list without alternatives yields LogicFalse.
        MathInfo nxtListVar = null;
        if (typeListVariables != null)
        {
            nxtListVar = typeListVariables.FirstOrDefault();
        }

        if (nxtListVar != null)
        {
            MathInfo bestResult = null;
            foreach (MathInfo nxtList in nxtListVar.Parameters)
            {
                SymSettingList setAsList = new SymSettingList(solution);
                setAsList.MakeSettingReplacements(nxtListVar, nxtList, typeComparer);
                MathInfo result = CalculateMinimumErrorCount(typeListVariables.Where(v => v != nxtListVar),
                    originalTermPairs, setAsList, typeComparer);
                if (bestResult == null ||
                    result.ParameterCount < bestResult.ParameterCount)
                {
                    bestResult = result;
                }
            }

            if (bestResult == null)
            {
                bestResult = Predefined.LogicFalse;
            }

            return bestResult;
        }

        // With no list variables left, the current settings are checked and the PlainList of
        // failing pairs is returned; its parameter count is the error count.
        return ValidatePairsList(originalTermPairs, solution, typeComparer);
    }

    /// <summary>
    /// Validate the list of type pairs that failed type pair validation.
    /// </summary>
    private static MathInfo ValidatePairsList(System.Collections.Generic.List<MathInfo> termPairs, SymSettingList solution, ITypeComparer typeComparer)
    {
        MathInfo plainList = new MathInfo(NamesCore.PlainList, BuildInvalidPairsList(termPairs, solution, typeComparer), null, Predefined.TypeObject, typeComparer);
        return plainList;
    }

    /// <summary>
    /// Builds an expression of the types that failed type pair validation.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<MathInfo> BuildInvalidPairsList(System.Collections.Generic.List<MathInfo> termPairs, SymSettingList solution, ITypeComparer typeComparer)
    {
        foreach (MathInfo nxtPair in termPairs)
        {
            // Each side is first replaced whole when it is itself a solution key, with the right
            // side read after the left replacement. All settings are then substituted through the
            // pair.
            MathInfo nxt = nxtPair;
            MathInfo lhs = nxt.Parameter(1);
            if (solution.ContainsKey(lhs))
            {
                nxt = nxt.ReplaceMatching(lhs, solution[lhs]);
            }

            MathInfo rhs = nxt.Parameter(2);
            if (solution.ContainsKey(rhs))
            {
                nxt = nxt.ReplaceMatching(rhs, solution[rhs]);
            }

            MathInfo eval = solution.MakeSubstitutions(nxt, true, typeComparer);
            // A pair still in Subtype form is evaluated by the comparer; a null evaluation keeps
            // the substituted expression.
            if (eval.NameID == NamesCore.Subtype)
            {
                MathInfo dotEval = typeComparer.EvaluateType(eval);
                if (dotEval != null)
                {
                    eval = dotEval;
                }
            }

            // Any result other than True is a failure, reported as the original pair equated with
            // its substituted subtype.
            if (eval.NameID != NamesLogic.True)
            {
                MathInfo eLhs = nxt.Parameter(1);
                MathInfo eRhs = nxt.Parameter(2);
                eLhs = solution.MakeSubstitutions(eLhs, true, typeComparer);
                eRhs = solution.MakeSubstitutions(eRhs, true, typeComparer);
                MathInfo pair = new MathInfo(NamesCore.Subtype, new MathInfo[2] { eLhs, eRhs }, null, Predefined.TypeBool, typeComparer);
                MathInfo e = new MathInfo(NamesLogic.Equal, new MathInfo[2] { nxtPair, pair }, null, Predefined.TypeBool, typeComparer);
                yield return e;
            }
        }
    }
}
