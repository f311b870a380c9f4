/*
 * Infers a type for every subterm of a MathInfo expression, and all of the work happens in the
 * constructor. It builds per-term type info, solves the type variables with
 * TypeVariableSolutionV39 and derives settings from that solution. It then narrows each solved
 * variable to a more specific type and walks the expression tree to record a TypeResult per
 * subterm ID. The steps run in a fixed order because each reads what the previous one wrote.
 * BuildMostSpecificType and BuildUnionType recurse into each other and share a memo list and an
 * in-progress set. Afterwards the properties expose the results and Get looks up per-term info.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    internal class TermListV39
    {
        /// <summary>
        /// Per-term type info keyed by expression ID, built once in the constructor and read by
        /// BuildTypeResults and Get.
        /// </summary>
        private readonly DefinedTerms defined;
        /// <summary>
        /// One provider is passed to the variable builder, the solution and the TypeN conversion,
        /// so the variables they create come from the same source.
        /// </summary>
        private readonly TypeVariableProvider variableProvider = new TypeVariableProvider();

        internal MathInfo Expr;
        /// <summary>
        /// Assigned only at the end of BuildTypeSolution; it stays null when inference is skipped
        /// or Build fails.
        /// </summary>
        internal Dictionary<MathInfo, MathInfo> DotTypeNLookup { get; set; }
        /// <summary>
        /// These three properties stay null when TypeDefinitions processing is already done;
        /// SolutionSettings and Solution also stay null when Build returns false.
        /// </summary>
        internal TypeSolutionSettings SolutionSettings { get; private set; }
        internal TypeVariableSolutionV39 BaseSolution { get; private set; }
        internal TypeSolution Solution { get; private set; }

        internal TermListV39(MathInfo expr, ITypeComparer typeComparer, TypeInferenceConfig config)
        {
            var t0 = SymTimer.Start("TermList");
            // Timing is switched off for the whole build and switched back on after it.
            SymTimer.SetEnable(false);

            Expr = expr;
            var typeVarBuilder = new TypeVariableBuilder(variableProvider);
            defined = new DefinedTerms(expr, config.RequiredType, typeVarBuilder, typeComparer);

            // When the config reports TypeDefinitions as done, no solving happens and only the
            // defined terms are available through Get.
            if (!config.Done(TypeInferenceProcessing.TypeDefinitions))
            {
                BaseSolution = new TypeVariableSolutionV39(defined, variableProvider, config, typeComparer);

                // A false result skips all settings and solution building, but the
                // order-substitution limit below is still checked.
                if (BaseSolution.Build(defined))
                {
                    var t1 = SymTimer.Start("BuildSolution1");
                    var currTypeData = BaseSolution.GetData();
                    SolutionSettings = new TypeSolutionSettings(currTypeData, defined.Values, typeComparer);
                    t1.Stop();

                    var t2 = SymTimer.Start("BuildSolution2");
                    SolutionSettings.FinalizeTypeErrors(currTypeData.OriginalPairsList, typeComparer);

                    // TypeSettingsAll must carry the finalized settings before narrowing, because
                    // BuildMostSpecificType and BuildUnionType read their starting values from it.
                    UpdateAllSolutionSettings();
                    t2.Stop();

                    var t3 = SymTimer.Start("BuildSolution3");
                    // Narrowing must come first, because BuildTypeSolution uses the narrowed
                    // TypeSettings as its substitution list.
                    BuildMostSpecificTypes(typeComparer);
                    BuildTypeSolution(SolutionSettings.TypeSettings, defined.RequiredDefinedType, typeComparer);
                    t3.Stop();
                }

                // Reaching the limit turns the whole inference into a SymTimeoutException, whether
                // or not Build succeeded.
                if (BaseSolution.OrderSubsitutionCount >= TypeInferencerLimits.MaxOrderSubstitution)
                {
                    throw new SymTimeoutException(string.Format(
                            "Order substitution reached maximum allowed", expr.ToString()));
                }
            }

            SymTimer.SetEnable(true);
            t0.Stop();
            var d = t0.Elapsed;
        }

        /// <summary>
        /// Only keys already present in TypeSettingsAll are overwritten; keys that exist only in
        /// TypeSettings are not added.
        /// </summary>
        private void UpdateAllSolutionSettings()
        {
            foreach (var item in SolutionSettings.TypeSettings.Keys)
            {
                if (SolutionSettings.TypeSettingsAll.ContainsKey(item))
                    SolutionSettings.TypeSettingsAll[item] = SolutionSettings.TypeSettings[item];
            }
        }

        /// <summary>
        /// The memo list is shared across all keys, so a variable narrowed for one key is reused
        /// for the next. inProgress is cleared per key because it only guards the current recursion
        /// chain against cycles.
        /// </summary>
        private void BuildMostSpecificTypes(ITypeComparer typeComparer)
        {
            var mostSpecificType = new SymSettingList(true);
            var inProgress = new HashSet<MathInfo>();

            // The keys are copied with ToList because the loop assigns into TypeSettings while
            // walking them.
            foreach (var item in SolutionSettings.TypeSettings.Keys.ToList())
            {
                SolutionSettings.TypeSettings[item] = BuildMostSpecificType(item, mostSpecificType, inProgress, typeComparer);
                inProgress.Clear();
            }
        }

        /// <summary>
        /// Returns the narrowed type for typeVar, starting from its TypeSettingsAll value or, if it
        /// has none, from typeVar itself. A List value may be replaced by the union from
        /// BuildUnionType when that union is one of its parameters. A compound typeVar whose
        /// setting has the same head is rebuilt with narrowed sub-expressions. A plain type
        /// variable that is not a dot-R variable may take the union outright. Results are memoized
        /// in specificType.
        /// </summary>
        private MathInfo BuildMostSpecificType(MathInfo typeVar, SymSettingList specificType, HashSet<MathInfo> inProgress, ITypeComparer typeComparer)
        {
            if (specificType.Keys.Contains(typeVar))
            {
                return specificType[typeVar];
            }

            MathInfo type;
            if (SolutionSettings.TypeSettingsAll.ContainsKey(typeVar))
            {
                type = SolutionSettings.TypeSettingsAll[typeVar];
            }
            else
            {
                type = typeVar;
            }

            // A cycle back to a variable already on the chain returns its unnarrowed setting. That
            // value is not memoized, so a later call outside the cycle still computes the full
            // result.
            if (inProgress.Contains(typeVar))
            {
                return type;
            }

            inProgress.Add(typeVar);

            if (type.NameID == NamesCode.List)
            {
                // We need to do the union where a variable and list are together.
                var namedUnionType = BuildUnionType(typeVar, specificType, inProgress, typeComparer);

                // For example, if type has parameters A and B and the union evaluates to B, type
                // becomes B; a union that matches no parameter leaves type unchanged.
                if (namedUnionType != null &&
                    namedUnionType.NameID != NamesCode.List &&
                    type.NameID == NamesCode.List)
                {
                    foreach (var item in type.Parameters)
                    {
                        if (item.IsSameAs(namedUnionType))
                        {
                            type = namedUnionType;
                            break;
                        }
                    }
                }
            }
            else if (typeVar.ParameterCount > 0 && type.NameID == typeVar.NameID)
            {
                // For example, typeVar F(a, b) with a setting headed by F becomes F(narrow(a),
                // narrow(b)), always typed as Type.
                var newParameters = new List<MathInfo>();

                foreach (var item in typeVar)
                {
                    newParameters.Add(BuildMostSpecificType(item, specificType, inProgress, typeComparer));
                }

                type = new MathInfo(type.NameID, newParameters, null, Predefined.TypeType, typeComparer);
            }
            else if (typeVar.IsTypeVariable && !TypeVariableProvider.IsDotRVariable(typeVar))
            {
                var namedUnionType = BuildUnionType(typeVar, specificType, inProgress, typeComparer);
                var unionType = namedUnionType;

                // A List or Null union is never taken. If the variable had an original condition,
                // the union is accepted only if it equals one of that condition's type instances;
                // with no condition, it is accepted.
                if (unionType != null && unionType.NameID != NamesCode.List && unionType.NameID != NamesCode.Null)
                {
                    if (BaseSolution.OriginalConditionList.ContainsKey(typeVar))
                    {
                        var containsType = BaseSolution.OriginalConditionList.Get(typeVar)
                            .TypeInstanceList.FirstOrDefault(instance => instance.IsSameAs(unionType)) != null;
                        if (containsType)
                            type = unionType;
                    }
                    else
                    {
                        type = unionType;
                    }
                }
            }

            // Every path that reaches here memoizes, including the case where no branch changed
            // type.
            specificType.Add(typeVar, type);
            return type;
        }

        /// <summary>
        /// Folds the left-hand types of every original pair whose right-hand type is typeVar into
        /// one union, and returns null when no pair matches. A left side that is itself a settings
        /// key is narrowed first, through the memo or by recursion. The first match is taken as is.
        /// Each further match is joined with TypeUnion, evaluated by the comparer and then by
        /// EvaluateTypeIntersectionAndUnionOfLists, and either step falls back to its input when it
        /// returns null. For example, pairs with left sides P and Q give P, then the evaluated
        /// TypeUnion(P, Q).
        /// </summary>
        private MathInfo BuildUnionType(MathInfo typeVar, SymSettingList specificType, HashSet<MathInfo> inProgress, ITypeComparer typeComparer)
        {
            MathInfo namedUnionType = null;
            foreach (var item in BaseSolution.OriginalPairsList.Pairs)
            {
                if (item.RHSType.UniqueType.IsSameAs(typeVar))
                {
                    MathInfo typeExpr = item.LHSType.UniqueType;

                    if (SolutionSettings.TypeSettingsAll.Keys.Contains(typeExpr))
                    {
                        if (specificType.Keys.Contains(typeExpr))
                            typeExpr = specificType[typeExpr];
                        else
                            typeExpr = BuildMostSpecificType(typeExpr, specificType, inProgress, typeComparer);
                    }

                    if (namedUnionType == null)
                    {
                        namedUnionType = typeExpr;
                    }
                    else
                    {
                        var parms = MathCommon.GetParameters(namedUnionType, typeExpr);

                        var unionType = new MathInfo(NamesCore.TypeUnion,
                                                     parms,
                                                     null,
                                                     Predefined.TypeType,
                                                     typeComparer);
                        var unionType2 = typeComparer.EvaluateType(unionType);

                        if (unionType2 == null)
                            unionType2 = unionType;

                        var evaledUnionType = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(unionType2, typeComparer);

                        if (evaledUnionType == null)
                            evaledUnionType = unionType2;

                        namedUnionType = evaledUnionType;
                    }
                }
            }

            return namedUnionType;
        }


        /// <summary>
        /// Turns the narrowed settings into the final Solution. It substitutes them into the
        /// required type, records a TypeResult per term top-down, narrows List-typed parents
        /// bottom-up and finally derives DotTypeNLookup from the results.
        /// </summary>
        private void BuildTypeSolution(SymSettingList solution, DefinedType requiredDefinedType, ITypeComparer typeComparer)
        {
            var tA = SymTimer.Start("BuildSolution3 - a");
            // A missing required type is treated as Object, so the root accepts any type.
            if (requiredDefinedType == null)
                requiredDefinedType = new DefinedType(Predefined.TypeObject);

            var assignedRequiredType = BuildAssignedType(requiredDefinedType.UniqueType, solution, typeComparer);
            tA.Stop();

            var tB = SymTimer.Start("BuildSolution3 - b");
            var typeResults = new Dictionary<int, TypeResult>();
            BuildTypeResults(Expr, assignedRequiredType, typeResults, solution, typeComparer);
            tB.Stop();

            var tC = SymTimer.Start("BuildSolution3 - c");
            // SetMostSpecificType indexes results by every subterm ID, so it must run after
            // BuildTypeResults has filled the dictionary.
            SetMostSpecificType(Expr, typeResults, typeComparer);
            tC.Stop();

            var tD = SymTimer.Start("BuildSolution3 - d");
            DotTypeNLookup = TypeNLookup.ConvertToTypeNVariables(typeResults, variableProvider, typeComparer);
            Solution = new TypeSolution(typeResults);
            tD.Stop();
        }

        /// <summary>
        /// Works post-order: it handles the children first and then unions their explicit types.
        /// Children whose Type is null are ignored. A single child with a non-explicit type stops
        /// the parent from being narrowed.
        /// </summary>
        private void SetMostSpecificType(MathInfo expr, Dictionary<int, TypeResult> assignedTypes, ITypeComparer typeComparer)
        {
            bool explicitType = true;
            MathInfo unionType = null;
            foreach (var item in expr.Parameters)
            {
                SetMostSpecificType(item, assignedTypes, typeComparer);

                var assignedType = assignedTypes[item.ID];
                if (assignedType.Type != null)
                {
                    if (!IsExplicitType(assignedType.Type, typeComparer))
                    {
                        explicitType = false;
                    }
                    else if (unionType == null)
                    {
                        unionType = assignedType.Type;
                    }
                    else
                    {
                        var newUnion = MathCommon.GetParameters(unionType, assignedType.Type);
                        // Each further explicit type is joined to the running union, which is
                        // re-evaluated after each addition.
                        unionType = typeComparer.EvaluateType(
                            new MathInfo(NamesCore.TypeUnion, newUnion, null, Predefined.TypeType, typeComparer));
                    }
                }
            }

            // Leaves, and parents with no explicit child types, keep their assigned type.
            if (expr.ParameterCount > 0 && unionType != null)
            {
                var assignedType = assignedTypes[expr.ID];

                if (assignedType.Type != null && !(assignedType.ObjectDefinition is DynamicObjectDefinition))
                {
                    // Only a List-typed parent whose object definition is not dynamic is narrowed.
                    // When no List member is a supertype of the union, the parent keeps its type.
                    if (explicitType && assignedType.Type.NameID == NamesCode.List)
                    {
                        var mostSpecific = GetMostSpecific(assignedType.Type, unionType, typeComparer);
                        if (mostSpecific != null)
                            assignedType.Type = mostSpecific;
                    }
                }
            }
        }

        /// <summary>
        /// A type is not explicit if it is headed by List or is an old-style dot-U variable. A map,
        /// as judged by the comparer, is also not explicit if any of its parameters recursively is
        /// not. Every other type counts as explicit.
        /// </summary>
        private bool IsExplicitType(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            var isExplicit = true;

            if (typeExpr.NameID == NamesCode.List)
            {
                isExplicit = false;
            }
            else if (TypeVariableProvider.IsDotUVariableOld(typeExpr))
            {
                isExplicit = false;
            }
            else if (typeComparer.IsMapTri(typeExpr) == TriState.Yes)
            {
                foreach (var item in typeExpr.Parameters)
                {
                    if (!IsExplicitType(item, typeComparer))
                        isExplicit = false;
                }
            }

            return isExplicit;
        }

        /// <summary>
        /// Among the parameters of typeExpr, it keeps those the union is a subtype of and prefers
        /// any that is a subtype of the current pick. For example, with parameters Object then Int,
        /// a union Nat, and a comparer ranking Nat below Int below Object, Object is picked first
        /// and then replaced by Int. Incomparable candidates keep the first one seen, and the
        /// result is null when none qualifies.
        /// </summary>
        private MathInfo GetMostSpecific(MathInfo typeExpr, MathInfo unionType, ITypeComparer typeComparer)
        {
            MathInfo mostSpecific = null;
            foreach (var item in typeExpr.Parameters)
            {
                if (typeComparer.IsSubTypeTri(unionType, item) == TriState.Yes)
                {
                    if (mostSpecific == null)
                    {
                        mostSpecific = item;
                    }
                    else if (typeComparer.IsSubTypeTri(item, mostSpecific) == TriState.Yes)
                    {
                        mostSpecific = item;
                    }
                }
            }
            return mostSpecific;
        }

        /// <summary>
        /// Works pre-order: it records the result for expr and then recurses into the children.
        /// Each type is the solved value of the term's result-type variable. A mismatch with
        /// requiredType is stored as an ErrorMessage on the result rather than thrown. Each subterm
        /// ID must be unique in the tree, or Dictionary.Add throws.
        /// </summary>
        private void BuildTypeResults(MathInfo expr, MathInfo requiredType, Dictionary<int, TypeResult> assignedTypes, SymSettingList solution, ITypeComparer typeComparer)
        {
            TermTypeInfo term = defined[expr.ID];

            var typeBuild = solution[term.DefinedTypes.ResultType.UniqueType];
            var objectDef = term.SelectObjectDefinition(expr, typeBuild, typeComparer);

            var typeResult = new TypeResult(typeBuild, expr.NameID, objectDef);
            if (!TypeFunctions.IsListCompatible(typeResult.Type, requiredType, typeComparer))
            {
                typeResult.ErrorMessage = new TypeErrorMessage(requiredType);
            }

            assignedTypes.Add(expr.ID, typeResult);

            // MathInfo parameters are numbered from 1, while the term's defined types are indexed
            // from 0, hence i - 1.
            for (int i = 1; i <= expr.ParameterCount; i++)
            {
                var nxtParm = expr.Parameter(i);
                var nxtType = GetRequiredType(i - 1, term, solution);

                BuildTypeResults(nxtParm, nxtType, assignedTypes, solution, typeComparer);
            }
        }

        /// <summary>
        /// Returns Object when the term defines too few types. For example, a term with 2 defined
        /// types asked for index 2 yields Object.
        /// </summary>
        private static MathInfo GetRequiredType(int paramIndex, TermTypeInfo term, SymSettingList solution)
        {
            MathInfo requiredType = Predefined.TypeObject;
            if (term.DefinedTypes.Count > paramIndex)
            {
                var definedType = term.DefinedTypes.Types.ElementAt(paramIndex);
                requiredType = solution[definedType.UniqueType];
            }
            return requiredType;
        }

        /// <summary>
        /// Substitutes solved values into typeExpr. An expression without type variables is
        /// returned as is, and a whole expression that is itself a key returns its solved value.
        /// Otherwise each map type variable with a solution is renamed to the name of its solved
        /// value, and MakeSubstitutions handles the rest.
        /// </summary>
        private MathInfo BuildAssignedType(MathInfo typeExpr, SymSettingList solution, ITypeComparer typeComparer)
        {
            // Typically no variables so just return origExpr
            if (!typeExpr.ContainsTypeVariables)
                return typeExpr;

            if (solution.ContainsKey(typeExpr))
                return solution[typeExpr];

            // Handle map variables
            var mapVariables = this.GetMapTypeVariables(typeExpr);
            foreach (var item in mapVariables)
            {
                if (solution.ContainsKey(item))
                {
                    var newVariable = solution[item];
                    typeExpr = typeExpr.Rename(item.NameID, newVariable.NameID);

                    // A null from Rename aborts with an exception instead of passing null on to
                    // MakeSubstitutions.
                    if (typeExpr == null)
                        throw new System.Exception("Unexpected null");
                }
            }

            return solution.MakeSubstitutions(typeExpr, true, typeComparer);
        }

        /// <summary>
        /// Lazily yields, depth-first with the parent before its children, every node that
        /// IsMapTypeVariable accepts. Each node is yielded as ReplaceParameterAndType(null, its
        /// ExpressionType), the form looked up in the solution.
        /// </summary>
        private IEnumerable<MathInfo> GetMapTypeVariables(MathInfo typeExpr)
        {
            if (TypeFunctions.IsMapTypeVariable(typeExpr))
                yield return typeExpr.ReplaceParameterAndType(null, typeExpr.ExpressionType);

            foreach (var item in typeExpr.Parameters)
            {
                foreach (var item2 in GetMapTypeVariables(item))
                    yield return item2;
            }
        }


        /// <summary>
        /// Works even when inference was skipped, because the defined terms are always built; an
        /// unknown ID is handled by the DefinedTerms indexer.
        /// </summary>
        public TermTypeInfo Get(MathInfo expr)
        {
            return defined[expr.ID];
        }
    }
}
