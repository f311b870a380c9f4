/*
 * Validates an inferred typing containing List types, each read as a set of alternatives. Type
 * variables on expression nodes are mapped to their solved types and laid over the full solution
 * settings. Every List in the merged settings is a choice point. For each alternative, the other
 * Lists are searched recursively for the assignment violating the fewest original term pairs.
 * Results are grouped by ascending error count into Tree(Error count = n, settings) nodes. If no
 * List yields a result, the violated pairs under the settings as they stand are reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    internal abstract class ValidateSolutionBase : GetTypeBase
    {
        public ValidateSolutionBase(int nameId)
            : base(nameId)
        {

        }

        /// <summary>
        /// Order of steps: map nodes to type variables, take each variable's solved type, apply
        /// DotTypeNLookup, then overlay onto a copy of TypeSettingsAll so these values override it.
        /// </summary>
        protected MathInfo ValidateExpression(MathInfo exprInfo, ITypeComparer typeComparer, MathContext context)
        {

            TermListV45 terms = GetTermList(exprInfo, typeComparer);
            MathInfo typedExprInfo = terms.Expr;

            Dictionary<int, MathInfo> exprVarTypes = new Dictionary<int, MathInfo>();

            BuildVarList(typedExprInfo, terms, exprVarTypes);

            SymSettingList varSolution = new SymSettingList(true);

            foreach (int termId in terms.Solution.ResultTypes.Keys)
            {
                TypeResult result = terms.Solution.ResultTypes[termId];
                // When several nodes share a type variable, the first result seen is kept.
                if (exprVarTypes.ContainsKey(termId))
                {
                    MathInfo var = exprVarTypes[termId];
                    if (!varSolution.ContainsKey(var))
                    {
                        varSolution.Add(var, result.Type);
                    }
                }
            }

            foreach (MathInfo listVar in terms.DotTypeNLookup.Keys)
            {
                MathInfo nList = terms.DotTypeNLookup[listVar];
                // Called with the lookup value first and the List key second, the reverse of how
                // BuildResult later uses the same lookup to label each List.
                varSolution.MakeSettingReplacements(nList, listVar, typeComparer);
            }

            SymSettingList remainingSolution = new SymSettingList(terms.SolutionSettings.TypeSettingsAll);

            foreach (MathInfo sol in varSolution.Keys)
            {
                MathInfo expr = varSolution[sol];
                remainingSolution[sol] = expr;
            }

            // A HashSet keeps repeated entries, as MathInfo equality defines them, to a single
            // choice point.
            HashSet<MathInfo> typeListExpressions = new HashSet<MathInfo>(GetLists(remainingSolution));

            MathInfo result = null;

            // A List holding unions, intersections or a nested List makes the whole call fail with
            // an error and a null result.
            if (ValidateTypeLists(typeListExpressions))
            {
                result = BuildResult(terms, remainingSolution, typeListExpressions, typeComparer);
            }
            else
            {
                context.AddError(new ErrorMessage("Invalid list of expressions"));
            }
            return result;
        }

        /// <summary>
        /// Each alternative of each List is fixed in turn and the error count is minimised over the
        /// other Lists. A tuple (lookup name, alternative, violated pairs) is recorded only when
        /// the List has a DotTypeNLookup entry. With Lists of 2 and 3 alternatives, at most 5
        /// tuples are recorded.
        /// </summary>
        private MathInfo BuildResult(TermListV45 terms, SymSettingList solution, HashSet<MathInfo> typeListExpressions, ITypeComparer typeComparer)
        {
            List<MathInfo> termPairExpressions = BuildTermPairExpressions(terms.BaseSolution.OriginalPairsList, typeComparer);

            List<Tuple<MathInfo, MathInfo, MathInfo>> results = new List<Tuple<MathInfo, MathInfo, MathInfo>>();

            foreach (MathInfo nxtListVar in typeListExpressions)
            {
                foreach (MathInfo instanceList in nxtListVar.Parameters)
                {
                    SymSettingList remainingSolution = new SymSettingList(solution);

                    remainingSolution.MakeSettingReplacements(nxtListVar, instanceList, typeComparer);

                    MathInfo requiredList = CalculateMinimumErrorCount(typeListExpressions.Where((v) => v != nxtListVar),
                        termPairExpressions,
                        remainingSolution,
                        typeComparer);

                    if (terms.DotTypeNLookup.ContainsKey(nxtListVar))
                    {
                        Tuple<MathInfo, MathInfo, MathInfo> result = new Tuple<MathInfo, MathInfo, MathInfo>(terms.DotTypeNLookup[nxtListVar], instanceList, requiredList);
                        results.Add(result);
                    }
                }
            }
            MathInfo rootExpr;
            if (results.Count == 0)
            {
                MathInfo rslt = CalculateMinimumErrorCount(null, termPairExpressions, solution, typeComparer);
                // The count is taken before a single violated pair is unwrapped, so it stays
                // correct after unwrapping.
                MathInfo err = BuildErrorExpr(rslt.ParameterCount, typeComparer);
                if (rslt.ParameterCount == 1)
                {
                    rslt = rslt.Parameter(1);
                }
                if (rslt.ParameterCount == 0)
                {
                    rootExpr = err;
                }
                else
                {
                    rootExpr = new MathInfo(NamesCore.Tree, new List<MathInfo>() { err, rslt }, null, Predefined.TypeObject, typeComparer);
                }
            }
            else
            {
                rootExpr = new MathInfo(NamesCore.PlainList, BuildParameters(results, typeComparer), null, Predefined.TypeObject, typeComparer);
                if (rootExpr.ParameterCount == 1)
                {
                    rootExpr = rootExpr.Parameter(1);
                }
            }
            return rootExpr;
        }

        /// <summary>
        /// Recursively maps each node ID to its defined type when that type is a type variable;
        /// Dictionary.Add throws if a node ID repeats.
        /// </summary>
        protected void BuildVarList(MathInfo exprInfo, TermListV45 terms, Dictionary<int, MathInfo> result)
        {
            TermList.Term varTerm = terms.Get(exprInfo);

            MathInfo varTypeExpr = varTerm.DefinedTypes.ResultType.UniqueType;

            if (varTypeExpr.IsTypeVariable)
            {
                result.Add(exprInfo.ID, varTypeExpr);
            }

            foreach (MathInfo param in exprInfo.Parameters)
            {
                BuildVarList(param, terms, result);
            }
        }


        /// <summary>
        /// Returns true for an empty set, and false as soon as any List contains a union or
        /// intersection or directly holds another List.
        /// </summary>
        private bool ValidateTypeLists(HashSet<MathInfo> typeListExpressions)
        {
            foreach (MathInfo nxtList in typeListExpressions)
            {
                if (!ValidateExpr(nxtList)) return false;

                if (nxtList.NameID == NamesCode.List)
                {
                    foreach (MathInfo nxtList1 in nxtList)
                    {
                        if (nxtList1.NameID == NamesCode.List)
                        {
                            return false;
                        }
                        else if (!ValidateExpr(nxtList1))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private bool ValidateExpr(MathInfo nxtList)
        {
            if (nxtList.Contains(NamesCore.TypeUnion)) return false;

            if (nxtList.Contains(NamesCore.TypeIntersection)) return false;

            return true;
        }

        private IEnumerable<MathInfo> GetLists(SymSettingList solution)
        {
            foreach (MathInfo expr in solution.Values)
            {
                foreach (MathInfo listExpr in GetExprLists(expr))
                {
                    yield return listExpr;
                }
            }
        }

        /// <summary>
        /// Descent stops at a List, so Lists nested inside a List are not returned separately;
        /// ValidateTypeLists rejects those instead.
        /// </summary>
        private IEnumerable<MathInfo> GetExprLists(MathInfo expr)
        {
            if (expr.NameID == NamesCode.List)
            {
                yield return expr;
            }
            else
            {
                foreach (MathInfo param in expr.Parameters)
                {
                    foreach (MathInfo listExpr in GetExprLists(param))
                    {
                        yield return listExpr;
                    }
                }
            }
        }

        /// <summary>
        /// Pairs whose left type is a ResultType are left out of error counting; the rest are kept
        /// in their ToSym form.
        /// </summary>
        private List<MathInfo> BuildTermPairExpressions(TermPairs originalTermPairs, ITypeComparer typeComparer)
        {
            List<MathInfo> termPairExpressions = new List<MathInfo>();

            foreach (TermPair pair in originalTermPairs.Pairs)
            {
                if (pair.LHSType.UniqueType.NameID != NamesCore.ResultType)
                {
                    termPairExpressions.Add(pair.ToSym(typeComparer));
                }
            }

            return termPairExpressions;
        }

        /// <summary>
        /// Consumes the list: each pass takes the smallest violated-pair count, emits one group and
        /// removes its tuples, so counts 2, 0, 2 yield a group for 0, then one group holding both
        /// 2s.
        /// </summary>
        private IEnumerable<MathInfo> BuildParameters(List<Tuple<MathInfo, MathInfo, MathInfo>> results, ITypeComparer typeComparer)
        {
            while (results.Count > 0)
            {
                int minErrCount = results.Min((t) => t.Item3.ParameterCount);

                IEnumerable<MathInfo> pList = results.Where((r) => r.Item3.ParameterCount == minErrCount).Select((r) => BuildInstanceExpr(r, typeComparer));

                MathInfo instanceList = new MathInfo(NamesCore.PlainList, pList, null, Predefined.TypeObject, typeComparer);
                if (instanceList.ParameterCount == 1)
                {
                    instanceList = instanceList.Parameter(1);
                }

                yield return new MathInfo(NamesCore.Tree, new List<MathInfo>() { BuildErrorExpr(minErrCount, typeComparer), instanceList }, null, Predefined.TypeObject, typeComparer);

                results.RemoveAll((r) => r.Item3.ParameterCount == minErrCount);
            }
        }

        private MathInfo BuildInstanceExpr(Tuple<MathInfo, MathInfo, MathInfo> r, ITypeComparer typeComparer)
        {
            // The recorded lookup name is set equal to the chosen alternative, followed by its
            // violated pairs when there are any.
            MathInfo constraint = new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(r.Item1, r.Item2), null, Predefined.TypeBool, typeComparer);
            if (r.Item3.ParameterCount == 0)
            {
                return constraint;
            }
            MathInfo constraintList = r.Item3;
            if (r.Item3.ParameterCount == 1)
            {
                constraintList = r.Item3.Parameter(1);
            }

            return new MathInfo(NamesCore.Tree, MathCommon.GetParameters(constraint, constraintList), null, Predefined.TypeObject, typeComparer);
        }
        protected static MathInfo BuildErrorExpr(int minErrCount, ITypeComparer typeComparer)
        {
            // The "Error count" name is registered as a local name on every call.
            MathInfo varZero = new MathInfo(MathCommon.NameList.RegisterName("Error count", "Local"), null, null, Predefined.TypeObject, typeComparer);
            MathInfo errorCount = MathCommon.NewNumber(minErrCount, typeComparer);

            MathInfo err = new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(varZero, errorCount), null, Predefined.TypeBool, typeComparer);
            return err;
        }

        /// <summary>
        /// Exhaustive search: take the first remaining List, try each alternative on a copy of the
        /// settings, recurse on the rest, and keep the result with the fewest parameters, the
        /// earliest on ties. k Lists of m alternatives each cost m^k pair validations. A List with
        /// no alternatives yields LogicFalse.
        /// </summary>
        private MathInfo CalculateMinimumErrorCount(IEnumerable<MathInfo> typeListVariables,
            List<MathInfo> originalTermPairs,
            SymSettingList solution,
            ITypeComparer typeComparer)
        {
            MathInfo nxtListVar = null;
            if (typeListVariables != null)
            {
                nxtListVar = typeListVariables.FirstOrDefault();
            }

            if (nxtListVar != null)
            {
                MathInfo result = null;

                foreach (MathInfo instanceList in nxtListVar.Parameters)
                {
                    SymSettingList remainingSolution = new SymSettingList(solution);

                    remainingSolution.MakeSettingReplacements(nxtListVar, instanceList, typeComparer);

                    // Filtering by reference removes only the List just fixed from the remaining
                    // choices.
                    MathInfo invalidList = CalculateMinimumErrorCount(typeListVariables.Where((v) => v != nxtListVar), originalTermPairs, remainingSolution, typeComparer);

                    if (result == null || invalidList.ParameterCount < result.ParameterCount)
                    {
                        result = invalidList;
                    }
                }
                if (result == null)
                {
                    result = Predefined.LogicFalse;
                }
                return result;
            }
            else
            {
                return ValidatePairsList(originalTermPairs, solution, typeComparer);
            }
        }

        private MathInfo ValidatePairsList(List<MathInfo> termPairs, SymSettingList solution, ITypeComparer typeComparer)
        {
            return new MathInfo(NamesCore.PlainList, BuildInvalidPairsList(termPairs, solution, typeComparer), null, Predefined.TypeObject, typeComparer);
        }

        /// <summary>
        /// Each pair's sides are first swapped for their settings when they are keys themselves,
        /// then substituted throughout, and a Subtype is evaluated by the comparer. Any pair not
        /// reduced to True is yielded as Equal(original pair, Subtype(substituted lhs, substituted
        /// rhs)).
        /// </summary>
        private IEnumerable<MathInfo> BuildInvalidPairsList(List<MathInfo> termPairs, SymSettingList solution, ITypeComparer typeComparer)
        {

            foreach (MathInfo nxtPair in termPairs)
            {
                MathInfo paramPair = nxtPair;

                MathInfo var = paramPair.Parameter(1);
                if (solution.ContainsKey(var))
                {
                    paramPair = paramPair.ReplaceMatching(var, solution[var]);
                }

                var = paramPair.Parameter(2);
                if (solution.ContainsKey(var))
                {
                    paramPair = paramPair.ReplaceMatching(var, solution[var]);
                }

                MathInfo substPairExpr = solution.MakeSubstitutions(paramPair, true, typeComparer);
                if (substPairExpr.NameID == NamesCore.Subtype)
                {
                    MathInfo testExpr = typeComparer.EvaluateType(substPairExpr);
                    // When the comparer cannot evaluate, the substituted form is kept and counts
                    // as violated.
                    if (testExpr != null)
                    {
                        substPairExpr = testExpr;
                    }
                }

                if (substPairExpr.NameID != NamesLogic.True)
                {
                    MathInfo lhs = paramPair.Parameter(1);
                    MathInfo rhs = paramPair.Parameter(2);
                    lhs = solution.MakeSubstitutions(lhs, true, typeComparer);

                    rhs = solution.MakeSubstitutions(rhs, true, typeComparer);

                    MathInfo td = new MathInfo(NamesCore.Subtype, new List<MathInfo>() { lhs, rhs }, null, Predefined.TypeBool, typeComparer);

                    MathInfo tree = new MathInfo(NamesLogic.Equal, new List<MathInfo>() { nxtPair, td }, null, Predefined.TypeBool, typeComparer);

                    yield return tree;
                }
            }
        }
    }

}
