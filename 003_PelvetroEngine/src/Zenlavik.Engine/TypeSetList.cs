/*
 * Narrows, for each conditioned type variable, the set of candidate types it may take. The
 * constructor first builds one TypeSet per acceptable condition. It then collects TypeIntersection
 * equalities that mention condition variables and turns each term pair into a symbolic constraint
 * in which variables without a set become Object. RefineTypeSets repeatedly drops candidates that
 * no assignment of the other set variables can satisfy, until a full pass changes nothing.
 * Finally, each set's result is written back into its condition. typeSets is the state shared by
 * nearly every method, so it must be filled before any expression is reduced.
 */
using Pelvetro;
using System;
using System.Collections.Generic;
using System.Linq;
using static Pelvetro.Engine.TypeFunctions;

namespace Zenlavik.Engine
{
    internal class TypeSetList : ISym
    {
        public IEnumerable<TypeSet> Items
        {
            get
            {
                return typeSets.Values;
            }
        }
        /// <summary>
        /// Keyed by each TypeSet's variable; a variable has at most one set.
        /// </summary>
        protected Dictionary<MathInfo, TypeSet> typeSets = new Dictionary<MathInfo, TypeSet>();
        /// <summary>
        /// Held in a HashSet, so identical reduced intersections are checked only once per pass.
        /// </summary>
        protected HashSet<MathInfo> typeIntersections = new HashSet<MathInfo>();

        protected List<MathInfo> pairsExprList = new List<MathInfo>();

        public TypeSetList(TermPairs pairsList, SymSettingList equalityList, TypeConditionList conditionList, ITypeComparer typeComparer)
        {
            var t1 = SymTimer.Start("TypeSetList - a");

            // Must run first, because ReplaceNonTypeSetVariables in the next two steps decides
            // what to keep by looking in typeSets.
            BuildTypeSets(conditionList);
            BuildTypeIntersectionList(equalityList, conditionList);
            foreach (var item in pairsList.Pairs)
            {
                var expr = item.ToSym(typeComparer);
                pairsExprList.Add(ReplaceNonTypeSetVariables(expr));
            }

            t1.Stop();

            var t2 = SymTimer.Start("TypeSetList - b");
            RefineTypeSets(typeComparer);

            // Writes each refined candidate set back into the condition it came from.
            foreach (var item in typeSets.Values)
            {
                item.Condition.Update(item.CurrentSet);
            }
            t2.Stop();
        }

        /// <summary>
        /// Returns true if the node, or any sub-expression enumerated from it at any depth, is a
        /// type variable.
        /// </summary>
        private bool ContainsTypeVariable(MathInfo nxtType)
        {
            if (nxtType.IsTypeVariable)
                return true;

            foreach (var item in nxtType)
            {
                if (ContainsTypeVariable(item))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps only TypeIntersection values that mention the key name of at least one condition.
        /// </summary>
        private void BuildTypeIntersectionList(SymSettingList equalityList, TypeConditionList conditionList)
        {
            foreach (var item in equalityList.Values)
            {
                if (item.NameID == NamesCore.TypeIntersection &&
                    ContainsConditionVariable(item, conditionList))
                {
                    typeIntersections.Add(ReplaceNonTypeSetVariables(item));
                }
            }
        }

        /// <summary>
        /// Every variable that has no TypeSet is replaced by Object, so later checks only vary the
        /// set variables. For example, TypeIntersection(a, b) with only a in a set becomes
        /// TypeIntersection(a, Object).
        /// </summary>
        private MathInfo ReplaceNonTypeSetVariables(MathInfo expr)
        {
            var retval = expr;
            var exprVariables = TypeFunctions.GetExprVariables(expr);

            foreach (var item in exprVariables)
            {
                if (!typeSets.ContainsKey(item))
                    retval = retval.ReplaceMatching(item, Predefined.TypeObject);
            }

            return retval;
        }

        /// <summary>
        /// Returns null instead of throwing for a variable without a set.
        /// </summary>
        public TypeSet Get(MathInfo key)
        {
            if (!typeSets.ContainsKey(key))
                return null;

            return typeSets[key];
        }

        public MathInfo ToSym(ITypeComparer typeComparer)
        {
            var parameters = typeSets.Values.Select(item => item.ToSym(typeComparer));
            var typeSetList = new MathInfo(
                           NamesTest.TypeSets,
                           parameters,
                           null,
                           Predefined.TypeObject,
                           typeComparer);

            return typeSetList;
        }

        public override string ToString()
        {
            return string.Format("TypeSetList - ({0})", typeSets.Count);
        }

        private void BuildTypeSets(TypeConditionList conditionList)
        {
            foreach (var item in conditionList.Items)
            {
                var newTypeSet = new TypeSet(item);
                if (ValidTypeSet(newTypeSet))
                    typeSets.Add(newTypeSet.Variable, newTypeSet);
            }
        }

        /// <summary>
        /// Rejects a set when any starting candidate contains the set's own variable. Such a
        /// variable gets no TypeSet and is therefore replaced by Object wherever it appears.
        /// </summary>
        private bool ValidTypeSet(TypeSet typeSet)
        {
            foreach (var item in typeSet.StartingSet)
            {
                if (item.Contains(typeSet.Variable))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Runs a fixed-point loop in which each pass applies every intersection and every pair
        /// constraint. Nothing is refined when ValidateTypeSets.Validate fails.
        /// </summary>
        protected virtual void RefineTypeSets(ITypeComparer typeComparer)
        {
            if (ValidateTypeSets.Validate(typeSets))
            {
                bool changedList;
                do
                {
                    changedList = false;
                    foreach (var item in typeIntersections)
                    {
                        if (UpdateTypeSetsFromIntersection(item, typeComparer))
                            changedList = true;
                    }

                    foreach (var item in pairsExprList)
                    {
                        var exprVariables = TypeFunctions.GetExprVariables(item);

                        foreach (var keyVariable in exprVariables)
                        {
                            // The indexer cannot miss here, because every variable left in a pair
                            // expression has a set; ReplaceNonTypeSetVariables removed the others.
                            var keySet = typeSets[keyVariable];

                            if (UpdateTypeSet(keySet, item, typeComparer))
                                changedList = true;
                        }

                    }

                } while (changedList);
            }
        }

        /// <summary>
        /// Expands the intersection one set variable at a time over that variable's candidates.
        /// Partial results are grouped by the expression they produce, each with the substitutions
        /// that led to it, and evaluated results equal to Null are dropped. Each variable is then
        /// updated to the values that appear in a surviving group. For example, with a in {Int,
        /// Bool} and TypeIntersection(a, Nat), a comparer giving Nat for the Int case and Null for
        /// the Bool case narrows a to {Int}.
        /// </summary>
        private bool UpdateTypeSetsFromIntersection(MathInfo intersectionExpr, ITypeComparer typeComparer)
        {
            // Parameter 1 - TypeIntersection that we will evaluate

            var listTypeIntersection = new Dictionary<MathInfo, TypeIntersection>()
                                           {
                                                   {intersectionExpr, new TypeIntersection(intersectionExpr)}
                                           };

            // New TypeIntersection
            var newListTypeIntersection = new Dictionary<MathInfo, TypeIntersection>();

            var setList = typeSets.Values.Where(set => intersectionExpr.Contains(set.Variable));

            foreach (var set in setList)
            {
                foreach (var currIntersection in listTypeIntersection.Values)
                {
                    foreach (var typeValue in set.CurrentSet)
                    {
                        var newIntersectionExpr = currIntersection.IntersectionExpr.ReplaceMatching(set.Variable, typeValue);
                        var newSubst = new TypeSubstitution(set.Variable, typeValue);

                        // Evaluation is attempted only when the replacement changed the
                        // expression; an unchanged one is kept without evaluating it.
                        if (newIntersectionExpr != currIntersection.IntersectionExpr)
                        {
                            // result was substituted so we should be able to evaluate it
                            var evalIntersectionExpr = typeComparer.EvaluateType(newIntersectionExpr);

                            // An expression the comparer cannot evaluate is kept in its
                            // substituted form.
                            if (evalIntersectionExpr == null)
                                evalIntersectionExpr = newIntersectionExpr;

                            if (evalIntersectionExpr.NameID != NamesTypes.Null)
                                AddIntersectionResult(newListTypeIntersection, newSubst, evalIntersectionExpr, currIntersection.Substitutions);
                        }
                        else
                        {
                            AddIntersectionResult(newListTypeIntersection, newSubst, newIntersectionExpr, currIntersection.Substitutions);
                        }

                    }
                }

                // Swap current and new lists so we can use the new list again
                var tmpItem = listTypeIntersection;
                listTypeIntersection = newListTypeIntersection;
                newListTypeIntersection = tmpItem;

                // After the swap, the old source dictionary is emptied and becomes the target for
                // the next variable.
                newListTypeIntersection.Clear();
            }

            // A variable with no surviving combination gets no entry here, so its set is left as
            // it was rather than emptied.
            var updateDictionary = new Dictionary<MathInfo, HashSet<MathInfo>>();

            foreach (var item in listTypeIntersection.Values)
            {
                foreach (var item2 in item.Substitutions)
                {
                    if (!updateDictionary.ContainsKey(item2.Variable))
                        updateDictionary.Add(item2.Variable, new HashSet<MathInfo>());

                    updateDictionary[item2.Variable].Add(item2.TypeValue);
                }
            }

            // Update list of type sets w/ new subsets
            var changedList = false;
            foreach (var item in updateDictionary.Keys)
            {
                if (typeSets[item].Update(updateDictionary[item]))
                    changedList = true;
            }

            return changedList;
        }

        /// <summary>
        /// Merges into the entry keyed by result, adding all earlier substitutions plus the new
        /// one. Different paths that reach the same result therefore share one entry and the union
        /// of their substitutions.
        /// </summary>
        private static void AddIntersectionResult(Dictionary<MathInfo, TypeIntersection> current,
                                                  TypeSubstitution newSubst,
                                                  MathInfo result,
                                                  HashSet<TypeSubstitution> substitutions)
        {
            if (!current.ContainsKey(result))
            {
                current.Add(result, new TypeIntersection(result));
            }

            var newIntersection = current[result];

            foreach (var item in substitutions)
            {
                newIntersection.Substitutions.Add(item);
            }
            newIntersection.Substitutions.Add(newSubst);
        }

        /// <summary>
        /// Keeps each candidate of keySet for which the expression, with that candidate
        /// substituted, can still be satisfied by some choice of the other set variables. If no
        /// candidate survives, the set is left unchanged rather than emptied.
        /// </summary>
        protected bool UpdateTypeSet(TypeSet keySet, MathInfo currentExpr, ITypeComparer typeComparer)
        {
            var changedList = false;
            var validTypeSet = new HashSet<MathInfo>();

            foreach (var item in keySet.CurrentSet)
            {
                var substExpr = currentExpr.ReplaceMatching(keySet.Variable, item);

                if (ValidateExpression(substExpr, new HashSet<MathInfo>(), typeComparer))
                {
                    validTypeSet.Add(item);
                }
            }

            if (validTypeSet.Count > 0)
            {
                if (keySet.Update(validTypeSet))
                    changedList = true;
            }

            return changedList;
        }

        /// <summary>
        /// Searches by backtracking. It takes the first variable not yet handled: if the variable
        /// has a set, it tries each candidate and succeeds on the first valid one; if not, it marks
        /// the variable handled and continues. Once no unhandled variable remains, only Subtype
        /// with two parameters and TypeIntersection can be valid; any other expression is rejected.
        /// </summary>
        private bool ValidateExpression(MathInfo expr, HashSet<MathInfo> handledVariables, ITypeComparer typeComparer)
        {
            var exprVariables = TypeFunctions.GetExprVariables(expr);

            var unhandled = exprVariables.FirstOrDefault(item => !handledVariables.Contains(item));
            if (unhandled != null)
            {
                if (typeSets.ContainsKey(unhandled))
                {
                    foreach (var item in typeSets[unhandled].CurrentSet)
                    {
                        var substExpr = expr.ReplaceMatching(unhandled, item);
                        if (ValidateExpression(substExpr, handledVariables, typeComparer))
                            return true;
                    }
                }
                else
                {
                    handledVariables.Add(unhandled);
                    return ValidateExpression(expr, handledVariables, typeComparer);
                }
            }
            else if (expr.NameID == NamesCore.Subtype && expr.ParameterCount == 2)
            {
                // Only a definite No rejects the pair, so an uncertain subtype answer counts as
                // valid.
                if (typeComparer.IsSubTypeTri(expr.Parameter(1), expr.Parameter(2)) != TriState.No)
                    return true;
            }
            else if (expr.NameID == NamesCore.TypeIntersection)
            {
                // An intersection that still has variables is judged by EvaluateIntersection
                // rather than rejected.
                return EvaluateIntersection(expr, typeComparer);
            }
            return false;
        }

        /// <summary>
        /// Intersects the concrete parameters through the comparer and stops early once the result
        /// is Null. Parameters that still contain type or map type variables are set aside. With
        /// only concrete parameters, the result is valid when their intersection is not Null.
        /// </summary>
        private bool EvaluateIntersection(MathInfo expr, ITypeComparer typeComparer)
        {
            MathInfo evalIntersection = null;
            var nonEvalParms = new HashSet<MathInfo>();
            foreach (var item in expr.Parameters)
            {
                if (item.ContainsTypeVariables || item.ContainsMapTypeVariables)
                {
                    nonEvalParms.Add(item);
                }
                else if (evalIntersection == null)
                {
                    evalIntersection = item;
                }
                else
                {
                    evalIntersection = typeComparer.TypeIntersection(evalIntersection, item);
                }

                if (evalIntersection != null && evalIntersection.IsSameAs(Predefined.TypeNull))
                {
                    break;
                }
            }

            // An empty concrete part makes the whole intersection invalid, whatever the variable
            // parts are.
            if (evalIntersection != null && evalIntersection.NameID == NamesTypes.Null)
                return false;

            if (nonEvalParms.Count > 0)
            {
                if (evalIntersection != null)
                    nonEvalParms.Add(evalIntersection);

                // A single set-aside part with no concrete result is rejected. Otherwise the
                // intersection is valid if some part is not reported as definitely outside every
                // other part.
                if (nonEvalParms.Count > 1)
                {
                    // We need to validate the pairs.  If we are mixed the intersection, we may not
                    // produce any valid value, so we have to remove the TypeIntersection here.
                    // Ex. Nat intersection Boo empty because Nat && Boo without a node value.
                    foreach (var firstItem in nonEvalParms)
                    {
                        var hasComparison = true;
                        foreach (var secondItem in nonEvalParms)
                        {
                            // Identity, not equality, skips the part itself; the HashSet has
                            // already merged equal parts.
                            if (ReferenceEquals(secondItem, firstItem))
                                continue;

                            if (typeComparer.IsSubTypeTri(firstItem, secondItem) == TriState.No)
                            {
                                hasComparison = false;
                                break;
                            }
                        }
                        if (hasComparison == true)
                        {
                            return true;
                        }
                    }
                }
            }
            else if (evalIntersection != null && evalIntersection.NameID != NamesTypes.Null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as expr contains the key name of any condition.
        /// </summary>
        private bool ContainsConditionVariable(MathInfo expr, TypeConditionList conditionList)
        {
            var retval = false;
            foreach (var item in conditionList.Items)
            {
                if (expr.Contains(item.Key.NameID))
                {
                    retval = true;
                    break;
                }
            }

            return retval;
        }
    }
}
