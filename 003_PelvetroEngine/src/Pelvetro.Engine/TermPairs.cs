/*
 * Holds the subtype constraints of type inference as pairs whose left side must fit within the
 * right, and rewrites them until they are simple. Every change goes through the list and both
 * indexes together, so the indexes can find pairs by their left (subtype) side or by their right
 * (parent) side. The set is filled from defined terms, from a symbolic expression, or from
 * existing pairs. SubstituteIntoPairs pushes a solved type into matching pairs. SimplifyTermPairs,
 * RefineCompoundPairs, RefineTypeUnionOrIntersectionPairs and RemoveUnneededTermPairs each split,
 * replace or drop pairs and report whether anything changed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    internal class TermPairs
    {
        //  This is a set of terms which specify the term pairs where the RHS and LHS are the type of each generic type
        //  They serve to constrain any generic types into a valid solution which presents a type of:
        //     the generic type if the the RHS and LHS are the same generic types.
        //      A defined type with substituted variables having a value that is a used linked to the original defined value
        //
        //  The overall list of term pairs have been sorted into two indexs on the subtype enle and the parent type

        protected TermPairIndex subtypePairIndex;
        protected TermPairIndex parentPairIndex;

        /// <summary>
        /// The master list; its order matters because duplicate checks only look at later
        /// positions.
        /// </summary>
        protected List<TermPair> pairs;

        internal IEnumerable<TermPair> Pairs { get { return pairs; } }
        internal int Count { get { return pairs.Count; } }

        /// <summary>
        /// Leaves pairs and both indexes null, so any member that touches them fails until they are
        /// assigned.
        /// </summary>
        protected TermPairs()
        {
        }

        /// <summary>
        /// Wraps each incoming pair in a new TermPair built from it, then indexes the new list;
        /// pairs enter without the duplicate and trivial filters of AddPair.
        /// </summary>
        public TermPairs(IEnumerable<TermPair> currentPairs)
        {
            pairs = new List<TermPair>(currentPairs.Select(p => new TermPair(p)));

            subtypePairIndex = new TermPairIndex(pairs, TermPairIndexType.Subtype);
            parentPairIndex = new TermPairIndex(pairs, TermPairIndexType.ParentType);
        }

        /// <summary>
        /// Builds pairs straight into the list, bypassing AddPair's filters, and creates the
        /// indexes only once every pair has been added.
        /// </summary>
        public TermPairs(IEnumerable<TermTypeInfo> definedTerms, DefinedType requiredDefinedType, ITypeComparer typeComparer)
        {
            pairs = new List<TermPair>();
            foreach (TermTypeInfo nxtTermList in definedTerms)
            {
                //  If Parent == null then this is the outermost term whose parent is the result of the type inference
                if (nxtTermList.Parent == null)
                {
                    // The outermost term is tied to the required result type; when no type is
                    // required it contributes no pair at all.
                    if (requiredDefinedType != null)
                    {
                        // Each built pair may break into several pairs through Split, and all of
                        // them are kept.
                        foreach (TermPair splitPair in nxtTermList.BuildPair(requiredDefinedType).Split(typeComparer))
                        {
                            pairs.Add(splitPair);
                        }
                    }
                }
                else
                {
                    // Inner terms build their own pairs against their parent, and each of those is
                    // split in the same way.
                    foreach (TermPair nxtPair in nxtTermList.BuildPairs(typeComparer))
                    {
                        foreach (TermPair splitPair in nxtPair.Split(typeComparer))
                        {
                            pairs.Add(splitPair);
                        }
                    }
                }
            }

            subtypePairIndex = new TermPairIndex(pairs, TermPairIndexType.Subtype);
            parentPairIndex = new TermPairIndex(pairs, TermPairIndexType.ParentType);
        }

        /// <summary>
        /// Reads a two-parameter term, left then right, gives each side its unique types and offers
        /// the pair to AddPair, which may drop it.
        /// </summary>
        internal virtual void BuildPair(MathInfo pairExpr, ITypeComparer typeComparer)
        {
            DefinedType lhsType = new DefinedType(pairExpr.Parameter(1), typeComparer);
            lhsType.InitializeUniqueTypes();

            DefinedType rhsType = new DefinedType(pairExpr.Parameter(2), typeComparer);
            rhsType.InitializeUniqueTypes();

            TermPair nxtPair = new TermPair(lhsType, rhsType);
            AddPair(nxtPair);
        }

        /// <summary>
        /// A pair is stored only when IsNeeded returns false, so explicit-only, always-true and
        /// repeated pairs never reach the list or the indexes.
        /// </summary>
        internal void AddPair(TermPair pair)
        {
            // check for a duplicate
            if (!IsNeeded(pair))
            {
                pairs.Add(pair);
                subtypePairIndex.AddPair(pair);
                parentPairIndex.AddPair(pair);
            }
        }

        /// <summary>
        /// With the default i of -1, the duplicate scan starts at index 0 and so compares against
        /// every stored pair.
        /// </summary>
        private bool IsNeeded(TermPair pair, int i = -1)
        {
            return (IsExplicitOnlyPair(pair) || IsAlwaysTrue(pair) || IsDuplicate(pair, i));
        }

        /// <summary>
        /// Removes the pair from the list and both indexes so the three stay in step.
        /// </summary>
        internal void RemovePair(TermPair pair)
        {
            pairs.Remove(pair);

            subtypePairIndex.RemovePair(pair);
            parentPairIndex.RemovePair(pair);
        }

        /// <summary>
        /// Pairs whose LHS holds original are found through the subtype index and pairs whose RHS
        /// holds it through the parent index. Each pair is rewritten and then re-indexed, or
        /// dropped once both sides become the same type.
        /// </summary>
        internal void SubstituteIntoPairs(MathInfo original, MathInfo replacementExpr, ITypeComparer typeComparer)
        {
            // A map type variable whose parameters are all map parameter variables is renamed by
            // NameID. Any other original is replaced structurally wherever it matches.
            bool originalIsVariable = IsMapVariable(original);

            List<TermPair> pairList = subtypePairIndex.Get(original);
            if (pairList != null)
            {
                // Iterates over a snapshot, because the index list is changed inside the loop.
                foreach (TermPair nxtPair in pairList.ToList())
                {
                    // The pair leaves the index before its LHS changes and is re-added afterwards,
                    // so it is filed under its new type.
                    subtypePairIndex.RemovePair(nxtPair);

                    if (originalIsVariable)
                    {
                        MathInfo newType = nxtPair.LHSType.UniqueType.Rename(original.NameID, replacementExpr.NameID);
                        // A null rename result, or one equal to the current type, leaves the pair
                        // untouched.
                        if (newType != null && newType != nxtPair.LHSType.UniqueType)
                        {
                            UpdatePairLHS(nxtPair, newType, typeComparer);
                        }
                    }
                    else
                    {
                        // When the whole LHS is original, it is replaced outright by a fresh
                        // defined type of the replacement.
                        if (nxtPair.LHSType.UniqueType.IsSameAs(original))
                        {
                            DefinedType newLHSType = new DefinedType(replacementExpr, typeComparer);
                            newLHSType.InitializeUniqueTypes();
                            nxtPair.ReplaceLHSType(newLHSType);
                        }
                        else
                        {
                            // Otherwise each matching sub-expression is replaced and the result is
                            // flattened before the pair is updated.
                            MathInfo newType = nxtPair.LHSType.UniqueType.ReplaceMatching(original, replacementExpr).Flatten();
                            if (newType != nxtPair.LHSType.UniqueType)
                            {
                                UpdatePairLHS(nxtPair, newType, typeComparer);
                            }
                        }
                    }

                    // Once substitution makes both sides identical the pair holds trivially. It
                    // was already taken out of the subtype index, so removing it from the list and
                    // the parent index finishes the job.
                    if (nxtPair.LHSType.UniqueType.IsSameAs(nxtPair.RHSType.UniqueType))
                    {
                        // A rouge pair is one which will be trivial and can be removed
                        pairs.Remove(nxtPair);
                        parentPairIndex.RemovePair(nxtPair);
                    }
                    else
                    {
                        subtypePairIndex.AddPair(nxtPair);
                    }
                }
            }

            // The second pass repeats the same steps on the RHS side, using the parent index.
            pairList = parentPairIndex.Get(original);
            if (pairList != null)
            {
                foreach (TermPair nxtPair in pairList.ToList())
                {
                    parentPairIndex.RemovePair(nxtPair);

                    if (originalIsVariable)
                    {
                        MathInfo newType = nxtPair.RHSType.UniqueType.Rename(original.NameID, replacementExpr.NameID);
                        if (newType != null && newType != nxtPair.RHSType.UniqueType)
                        {
                            UpdatePairRHS(nxtPair, newType, typeComparer);
                        }
                    }
                    else
                    {
                        if (nxtPair.RHSType.UniqueType.IsSameAs(original))
                        {
                            DefinedType newRHSType = new DefinedType(replacementExpr, typeComparer);
                            newRHSType.InitializeUniqueTypes();
                            nxtPair.ReplaceRHSParameter(newRHSType);
                        }
                        else
                        {
                            // For a location variable, the first parameter names the variable and
                            // the second encodes a location within it. The RHS becomes the part of
                            // the replacement found at that location.
                            if (nxtPair.RHSType.Category == TypeCategory.TypeLocationVariable)
                            {
                                // This Ref defines the variable in the location variable
                                if (nxtPair.RHSType.UniqueType.Parameter(1).IsSameAs(original))
                                {
                                    // If the location cannot be read, or the replacement has
                                    // nothing at that location, the RHS stays as it was.
                                    MathLocation location = new MathLocation();
                                    if (location.FromSym(nxtPair.RHSType.UniqueType.Parameter(2)))
                                    {
                                        MathInfo expr = location.Get(replacementExpr);
                                        if (expr != null)
                                        {
                                            DefinedType newRHSType = new DefinedType(expr, typeComparer);
                                            // Falls back to the original type when the defined
                                            // type produces no unique type.
                                            if (newRHSType.UniqueType == null)
                                            {
                                                newRHSType.UniqueType = newRHSType.OriginalType;
                                            }
                                            nxtPair.ReplaceRHSParameter(newRHSType);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                MathInfo newType = nxtPair.RHSType.UniqueType.ReplaceMatching(original, replacementExpr);
                                if (newType != nxtPair.RHSType.UniqueType)
                                {
                                    UpdatePairRHS(nxtPair, newType, typeComparer);
                                }
                            }
                        }
                    }

                    // This mirrors the trivial-pair check of the first pass, with the roles of the
                    // two indexes swapped.
                    if (nxtPair.LHSType.UniqueType.IsSameAs(nxtPair.RHSType.UniqueType))
                    {
                        // A rogue pair is one which will be trivial and can be removed
                        pairs.Remove(nxtPair);
                        subtypePairIndex.RemovePair(nxtPair);
                    }
                    else
                    {
                        parentPairIndex.AddPair(nxtPair);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the comparer's evaluated form of the new type when it yields one, otherwise the
        /// type as given, and installs it as the RHS with its unique types initialised.
        /// </summary>
        internal static void UpdatePairRHS(TermPair nxtPair, MathInfo newParentType, ITypeComparer typeComparer)
        {
            MathInfo finalType = typeComparer.EvaluateType(newParentType);
            if (finalType != null)
            {
                newParentType = finalType;
            }
            DefinedType newRHSType = new DefinedType(newParentType, typeComparer);
            newRHSType.InitializeUniqueTypes();
            nxtPair.ReplaceRHSParameter(newRHSType);
        }

        /// <summary>
        /// Same steps as UpdatePairRHS, applied to the LHS.
        /// </summary>
        internal static void UpdatePairLHS(TermPair nxtPair, MathInfo newResultType, ITypeComparer typeComparer)
        {
            MathInfo finalType = typeComparer.EvaluateType(newResultType);
            if (finalType != null)
            {
                newResultType = finalType;
            }
            DefinedType newLHSType = new DefinedType(newResultType, typeComparer);
            newLHSType.InitializeUniqueTypes();
            nxtPair.ReplaceLHSType(newLHSType);
        }

        /// <summary>
        /// True only for a map type variable whose every parameter is a map parameter variable; one
        /// with no parameters counts as true.
        /// </summary>
        private bool IsMapVariable(MathInfo original)
        {
            if (original.IsMapTypeVariable)
            {
                foreach (MathInfo parameter in original.Parameters)
                {
                    if (!TypeFunctions.IsMapParameterVariable(parameter))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces each pair of single-parameter type functions with a pair of their sole
        /// parameters, for example F(X) against G(Y) becoming X against Y. The replacement goes
        /// through AddPair, so it lands at the end of the list and may be dropped as trivial or
        /// repeated.
        /// </summary>
        internal bool SimplifyTermPairs(ITypeComparer typeComparer)
        {
            bool simplified = false;
            for (int i = 0; i < pairs.Count; i++)
            {
                TermPair nxtPair = pairs[i];
                if (CanBeSimplified(nxtPair.LHSType, nxtPair.RHSType))
                {
                    TermPair newPair = new TermPair(nxtPair.LHSType.UniqueType.Parameter(1), nxtPair.RHSType.UniqueType.Parameter(1), typeComparer);
                    RemovePair(nxtPair);
                    AddPair(newPair);
                    simplified = true;
                }
            }
            return simplified;
        }

        /// <summary>
        /// Requires both sides to be type functions with exactly one parameter. The function names
        /// themselves are not compared.
        /// </summary>
        private bool CanBeSimplified(DefinedType lHSType, DefinedType rHSType)
        {
            // both must be 1 parameters
            if (lHSType.UniqueType.ParameterCount != 1)
            {
                return false;
            }
            // parameters must be same
            if (lHSType.UniqueType.ParameterCount != rHSType.UniqueType.ParameterCount)
            {
                return false;
            }
            if (lHSType.Category != TypeCategory.TypeFunction)
            {
                return false;
            }
            if (lHSType.Category != rHSType.Category)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Breaks map and type-function pairs into simpler pairs. The index stays put whenever the
        /// current pair is removed, because the next pair shifts into that slot, and new pairs are
        /// appended at the end, so they are visited later in the same call.
        /// </summary>
        internal bool RefineCompoundPairs(Dictionary<MathInfo, GenericType> genericTypes, TypeInferenceConfig config, ITypeComparer typeComparer)
        {
            bool changed = false;
            for (int i = 0; i < pairs.Count; )
            {
                TermPair nxtPair = pairs[i];
                // Pairs with a union or intersection on either side are left for
                // RefineTypeUnionOrIntersectionPairs.
                if (nxtPair.RHSType.UniqueType.NameID != NamesCore.TypeUnion
                   && nxtPair.RHSType.UniqueType.NameID != NamesCore.TypeIntersection
                   && nxtPair.LHSType.UniqueType.NameID != NamesCore.TypeUnion
                   && nxtPair.LHSType.UniqueType.NameID != NamesCore.TypeIntersection)
                {
                    // Map pairs have a map on at least one side and a map or explicit type on the
                    // other; function pairs follow the same rule with type functions.
                    bool isMapPair = (nxtPair.RHSType.Category == TypeCategory.ExplicitType && nxtPair.LHSType.Category == TypeCategory.MapType)
                        || (nxtPair.RHSType.Category == TypeCategory.MapType && nxtPair.LHSType.Category == TypeCategory.ExplicitType)
                        || (nxtPair.RHSType.Category == TypeCategory.MapType && nxtPair.LHSType.Category == TypeCategory.MapType);
                    bool isFunctionPair = (nxtPair.RHSType.Category == TypeCategory.ExplicitType && nxtPair.LHSType.Category == TypeCategory.TypeFunction)
                        || (nxtPair.RHSType.Category == TypeCategory.TypeFunction && nxtPair.LHSType.Category == TypeCategory.ExplicitType)
                        || (nxtPair.RHSType.Category == TypeCategory.TypeFunction && nxtPair.LHSType.Category == TypeCategory.TypeFunction);
                    if (isMapPair || isFunctionPair)
                    {
                        // When the parameters differ, the comparer's subtype conditions replace
                        // the pair. The new pairs are added while the original is still stored, so
                        // one equal to the original is rejected as a duplicate.
                        if (!SameParameters(nxtPair.RHSType.UniqueType, nxtPair.LHSType.UniqueType))
                        {
                            BuildCompoundPairs(nxtPair, genericTypes, typeComparer);
                            RemovePair(nxtPair);
                            changed = true;
                        }
                        else
                        {
                            MathInfo lhsUniqueType = nxtPair.LHSType.UniqueType;
                            MathInfo rhsUniqueType = nxtPair.RHSType.UniqueType;
                            // A pair whose first LHS parameter is already a map parameter variable
                            // is left in place and the index moves on.
                            if (SameParameters(lhsUniqueType, rhsUniqueType) && !TypeFunctions.IsMapParameterVariable(lhsUniqueType.Parameter(1)))
                            {
                                MathInfo expr = nxtPair.ToSym(typeComparer);

                                // Both sides of the symbolic form get generic map variable
                                // parameters before the pair is rebuilt from it.
                                MathInfo symParameters = SwapToParameterVariables(expr);

                                TermPair newPair = new TermPair(symParameters.Parameter(1), symParameters.Parameter(2), typeComparer);
                                RemovePair(nxtPair);
                                AddPair(newPair);
                                changed = true;
                            }
                            else
                            {
                                i++;
                            }
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
            // A single config step covers the whole pass, however many pairs changed.
            if (changed)
            {
                config.Step();
            }
            return changed;
        }

        /// <summary>
        /// Empties the list and both indexes together.
        /// </summary>
        internal void Clear()
        {
            pairs.Clear();
            subtypePairIndex.Clear();
            parentPairIndex.Clear();
        }

        /// <summary>
        /// Runs one refinement of the pairs on its own (the TermPairsRefine test functions); a refinement
        /// that changes the pairs counts as a step of the config.
        /// </summary>
        internal void ExecuteTestFunction(TypeVariableFunction whichFunction, TypeInferenceConfig config, ITypeComparer typeComparer)
        {
            // RefineCompoundPairs steps the config itself, so only the other two refinements step
            // it here.
            switch (whichFunction)
            {
                case TypeVariableFunction.RefineCompoundPairs:
                    RefineCompoundPairs(new Dictionary<MathInfo, GenericType>(), config, typeComparer);
                    break;
                case TypeVariableFunction.RemoveUnneededPairs:
                    if (RemoveUnneededTermPairs())
                    {
                        config.Step();
                    }
                    break;
                case TypeVariableFunction.RefineTypeUnionOrIntersectionPairs:
                    if (RefineTypeUnionOrIntersectionPairs(typeComparer))
                    {
                        config.Step();
                    }
                    break;
                default:
                    // Any other function value is rejected.
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Splits a pair whose parent type is an intersection, or whose subtype is a union, into one pair per member.
        /// </summary>
        private bool RefineTypeUnionOrIntersectionPairs(ITypeComparer typeComparer)
        {
            // The loop walks a snapshot, because pairs are removed and added during it. An
            // intersection parent wins when both splits apply.
            bool changed = false;
            foreach (TermPair pair in pairs.ToList())
            {
                MathInfo lhs = pair.LHSType.UniqueType;
                MathInfo rhs = pair.RHSType.UniqueType;
                // Splits need at least two members. For example, A against Intersection(B, C)
                // becomes A against B and A against C.
                bool splitParent = rhs.NameID == NamesCore.TypeIntersection && rhs.ParameterCount > 1;
                // Union(A, B) against C becomes A against C and B against C.
                bool splitSubtype = !splitParent && lhs.NameID == NamesCore.TypeUnion && lhs.ParameterCount > 1;
                if (splitParent || splitSubtype)
                {
                    RemovePair(pair);
                    // Each member gets its own defined type, and the side that was not split is
                    // reused in every new pair.
                    foreach (MathInfo item in (splitParent ? rhs : lhs).Parameters)
                    {
                        DefinedType definedType = new DefinedType(item, typeComparer);
                        definedType.InitializeUniqueTypes();
                        AddPair(splitParent ? new TermPair(pair.LHSType, definedType) : new TermPair(definedType, pair.RHSType));
                    }
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Compares parameters position by position with the 1-based Parameter accessor. F(a, b)
        /// and G(a, b) match because the names are ignored, while F(a) and G(a, b) fail on the
        /// count.
        /// </summary>
        private bool SameParameters(MathInfo uniqueType1, MathInfo uniqueType2)
        {
            if (uniqueType1.ParameterCount != uniqueType2.ParameterCount)
            {
                return false;
            }

            for (int i = 1; i <= uniqueType2.ParameterCount; i++)
            {
                if (!uniqueType1.Parameter(i).IsSameAs(uniqueType2.Parameter(i)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns the comparer's conditions for the pair into new pairs. Subtype conditions always
        /// yield a pair, while equality conditions yield one only when a side is a known generic
        /// type. Known generic types reuse their existing defined type instead of building a new
        /// one.
        /// </summary>
        private void BuildCompoundPairs(TermPair pair, Dictionary<MathInfo, GenericType> genericTypes, ITypeComparer typeComparer)
        {
            // Construct any inner pairs;
            foreach (MathInfo subtypeCondition in typeComparer.GetSubtypeConditions(pair.LHSType.UniqueType, pair.RHSType.UniqueType))
            {
                // When both sides may be maps and share parameters, their parameters are swapped
                // for map parameter variables first.
                if (subtypeCondition.NameID == NamesCore.Subtype && subtypeCondition.ParameterCount == 2)
                {
                    MathInfo lHS = subtypeCondition.Parameter(1);
                    MathInfo rHS = subtypeCondition.Parameter(2);

                    if (typeComparer.IsMapTri(lHS) == TriState.Maybe
                        && typeComparer.IsMapTri(rHS) == TriState.Maybe
                        && SameParameters(lHS, rHS))
                    {
                        // Swap to parameter variables
                        MathInfo symParameters = SwapToParameterVariables(subtypeCondition); 

                        lHS = symParameters.Parameter(1);
                        rHS = symParameters.Parameter(2);
                    }
                    // find any predefined types
                    DefinedType lhsType = genericTypes.ContainsKey(lHS) ? genericTypes[lHS].Defined : new DefinedType(lHS);

                    DefinedType rhsType;
                    if (genericTypes.ContainsKey(rHS))
                    {
                        rhsType = genericTypes[rHS].Defined;
                    }
                    else
                    {
                        rhsType = new DefinedType(rHS, typeComparer);
                        // Falls back to the original type when no unique type is produced.
                        if (rhsType.UniqueType == null)
                        {
                            rhsType.UniqueType = rhsType.OriginalType;
                        }
                    }

                    // A subtype requires that rHS must be castable to LHS
                    TermPair newPair = new TermPair(lhsType, rhsType, false);
                    // Subtype conditions are built with the flag set to false, while equality
                    // conditions below pass true.
                    AddPair(newPair);
                }
                else if (subtypeCondition.NameID == NamesLogic.Equal && subtypeCondition.ParameterCount == 2)
                {
                    MathInfo lHS = subtypeCondition.Parameter(1);
                    MathInfo rHS = subtypeCondition.Parameter(2);

                    // find any predefined types
                    DefinedType lhsType = genericTypes.ContainsKey(lHS) ? genericTypes[lHS].Defined : new DefinedType(lHS);

                    DefinedType rhsType;
                    if (genericTypes.ContainsKey(rHS))
                    {
                        rhsType = genericTypes[rHS].Defined;
                    }
                    else
                    {
                        rhsType = new DefinedType(rHS, typeComparer);
                        if (rhsType.UniqueType == null)
                        {
                            rhsType.UniqueType = rhsType.OriginalType;
                        }
                    }

                    // The side that is a known generic type goes first; when neither is known, the
                    // equality is dropped.
                    TermPair equalityPair = null;
                    if (genericTypes.ContainsKey(lHS))
                    {
                        equalityPair = new TermPair(lhsType, rhsType, true);
                    }
                    else if (genericTypes.ContainsKey(rHS))
                    {
                        equalityPair = new TermPair(rhsType, lhsType, true);
                    }
                    if (equalityPair != null)
                    {
                        AddPair(equalityPair);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds both sides of a two-parameter expression with freshly built map variable
        /// parameters of the same count, then rebuilds the expression from the two new sides.
        /// </summary>
        private MathInfo SwapToParameterVariables(MathInfo expr)
        {
            MathInfo lhsType = expr.Parameter(1);
            lhsType = lhsType.ReplaceParameterAndType(TypeFunctions.BuildMapVariableParameters(lhsType.ParameterCount), lhsType.ExpressionType, null);

            MathInfo rhsType = expr.Parameter(2);
            rhsType = rhsType.ReplaceParameterAndType(TypeFunctions.BuildMapVariableParameters(rhsType.ParameterCount), lhsType.ExpressionType, null);

            return expr.ReplaceParameterAndType(new List<MathInfo> { lhsType, rhsType }, expr.ExpressionType, null);
        }

        /// <summary>
        /// Drops explicit-only, repeated and always-true pairs, advancing only past pairs it keeps.
        /// Duplicates are checked only against later positions, so in [P, Q, P'] with P' equal to
        /// P, P goes and P' stays.
        /// </summary>
        internal bool RemoveUnneededTermPairs()
        {
            bool changed = false;
            for (int i = 0; i < pairs.Count; )
            {
                TermPair nxtPair = pairs[i];

                if (IsExplicitOnlyPair(nxtPair) || IsDuplicate(nxtPair, i) || IsAlwaysTrueV36(nxtPair))
                {
                    RemovePair(nxtPair);
                    changed = true;
                }
                else
                {
                    i++;
                }
            }

            return changed;
        }

        /// <summary>
        /// Holds when both sides are the same, the RHS union contains the LHS, the LHS intersection
        /// contains the RHS, the RHS is object, or the LHS is null. For example, A against Union(A,
        /// B) always holds.
        /// </summary>
        private bool IsAlwaysTrue(TermPair pair)
        {
            // Either LHS is the same as the RHS or the RHS is an object type

            if (pair.LHSType.UniqueType.IsSameAs(pair.RHSType.UniqueType))
            {
                return true;
            }

            if (pair.RHSType.UniqueType.NameID == NamesCore.TypeUnion)
            {
                foreach (MathInfo parameter in pair.RHSType.UniqueType.Parameters)
                {
                    if (parameter.IsSameAs(pair.LHSType.UniqueType))
                    {
                        return true;
                    }
                }
            }
            if (pair.LHSType.UniqueType.NameID == NamesCore.TypeIntersection)
            {
                foreach (MathInfo parameter in pair.LHSType.UniqueType.Parameters)
                {
                    if (parameter.IsSameAs(pair.RHSType.UniqueType))
                    {
                        return true;
                    }
                }
            }
            if (pair.RHSType.UniqueType.IsSameAs(Predefined.TypeObject))
            {
                return true;
            }

            if (pair.LHSType.UniqueType.IsSameAs(Predefined.TypeNull))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the same rules as IsAlwaysTrue; RemoveUnneededTermPairs uses this form.
        /// </summary>
        private bool IsAlwaysTrueV36(TermPair pair)
        {
            // Either LHS is the same as the RHS or the RHS is an object type

            if (pair.LHSType.UniqueType.IsSameAs(pair.RHSType.UniqueType))
            {
                return true;
            }

            if (pair.RHSType.UniqueType.NameID == NamesCore.TypeUnion)
            {
                foreach (MathInfo parameter in pair.RHSType.UniqueType.Parameters)
                {
                    if (parameter.IsSameAs(pair.LHSType.UniqueType))
                    {
                        return true;
                    }
                }
            }
            if (pair.LHSType.UniqueType.NameID == NamesCore.TypeIntersection)
            {
                foreach (MathInfo parameter in pair.LHSType.UniqueType.Parameters)
                {
                    if (parameter.IsSameAs(pair.RHSType.UniqueType))
                    {
                        return true;
                    }
                }
            }
            if (pair.RHSType.UniqueType.IsSameAs(Predefined.TypeObject))
            {
                return true;
            }

            if (pair.LHSType.UniqueType.IsSameAs(Predefined.TypeNull))
            {
                return true;
            }
            return false;
        }

        private bool CanDiscardSubtypeOfObject(MathInfo uniqueType, ITypeComparer typeComparer)
        {
            TypeCategory category = DefinedType.GetTypeCategory(uniqueType, typeComparer);
            switch (category)
            {
                case TypeCategory.GenericType:
                case TypeCategory.TypeMultipleVariable:
                case TypeCategory.ResultType:
                    return true;
                case TypeCategory.TypeLocationVariable:
                    return uniqueType.ParameterCount == 2 && CanDiscardSubtypeOfObject(uniqueType.Parameter(1), typeComparer);
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Scans only positions after i, so with i of -1 every stored pair is checked.
        /// </summary>
        private bool IsDuplicate(TermPair nxtPair, int i)
        {
            bool duplicate = false;
            for (int j = i + 1; j < pairs.Count; j++)
            {
                if (IsDuplicatePair(nxtPair, pairs[j]))
                {
                    duplicate = true;
                    break;
                }
            }
            return duplicate;
        }

        /// <summary>
        /// Pairs match when both their LHS and their RHS unique types are the same, even if they
        /// are different objects.
        /// </summary>
        private bool IsDuplicatePair(TermPair pair, TermPair testPair)
        {
            // We should never have the SAME object here
            if (pair.LHSType.UniqueType.IsSameAs(testPair.LHSType.UniqueType)
                 && pair.RHSType.UniqueType.IsSameAs(testPair.RHSType.UniqueType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only pairs with fully explicit types on both sides qualify, since no variable can change
        /// their outcome.
        /// </summary>
        private bool IsExplicitOnlyPair(TermPair pair)
        {
            bool isExplicit1 = IsExplictDefinedType(pair.LHSType);
            bool isExplicit2 = IsExplictDefinedType(pair.RHSType);

            // If both terms have an explicit generic type which never varies,
            // We have one class structure over another etc. These pairs can be removed becuase they will always succeed
            return (isExplicit1 && isExplicit2);
        }

        /// <summary>
        /// An explicit type qualifies, and a map type qualifies only when it is not a variable and
        /// each child qualifies in turn, checked recursively. Every other category is treated as
        /// not explicit.
        /// </summary>
        private bool IsExplictDefinedType(DefinedType defined)
        {
            switch (defined.Category)
            {
                case TypeCategory.ExplicitType:
                    return true;
                case TypeCategory.MapType:
                    // if there are any variables in here then this is not explict
                    if (defined.OriginalType.IsVariable || defined.OriginalType.IsMapTypeVariable)
                    {
                        return false;
                    }
                    else
                    {
                        // Check each child is also explicit
                        foreach (DefinedType child in defined.ChildDefinedTypes.Types)
                        {
                            if (!IsExplictDefinedType(child))
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                default:
                    return false;
            }
        }
        /// <summary>
        /// Yields nothing when the index has no entry for the type, instead of returning null.
        /// </summary>
        internal IEnumerable<TermPair> GetSubtypeList(MathInfo uniqueType)
        {
            List<TermPair> termPairs = subtypePairIndex.Get(uniqueType);
            if (termPairs != null)
            {
                foreach (TermPair pair in termPairs)
                {
                    yield return pair;
                }
            }
        }

        internal IEnumerable<TermPair> GetParentTypeList(MathInfo uniqueType)
        {
            List<TermPair> termPairs = parentPairIndex.Get(uniqueType);
            if (termPairs != null)
            {
                foreach (TermPair pair in termPairs)
                {
                    yield return pair;
                }
            }
        }

        /// <summary>
        /// Creates the indexes before building pairs, because AddPair updates them. A null
        /// expression gives an empty set.
        /// </summary>
        public TermPairs(MathInfo symExpr, ITypeComparer typeComparer)
        {
            pairs = new List<TermPair>();
            subtypePairIndex = new TermPairIndex(pairs, TermPairIndexType.Subtype);
            parentPairIndex = new TermPairIndex(pairs, TermPairIndexType.ParentType);
            if (symExpr != null)
            {
                foreach (MathInfo nxtPair in symExpr.Parameters)
                {
                    // Only two-parameter subtype terms become pairs; any other parameter is
                    // skipped.
                    if (nxtPair.NameID == NamesCore.Subtype && nxtPair.ParameterCount == 2)
                    {
                        BuildPair(nxtPair, typeComparer);
                    }
                }
            }
        }

        internal MathInfo ToSym(ITypeComparer typeComparer)
        {
            IEnumerable<MathInfo> parameters = pairs.Select(p => p.ToSym(typeComparer));

            // Wraps each pair's symbolic form as a parameter of one expression typed as object.
            return new MathInfo(NamesTest.TermPairs, parameters, null, Predefined.TypeObject, typeComparer);
        }
    }
}
