/*
 * Solves the types of an expression tree. The constructor collects the defined terms and runs the
 * type-variable solver. It then finalizes the solver's settings and walks the tree to give every
 * node ID a TypeResult. Finally it narrows list types to the most specific match and builds the
 * dot-type lookup. The single variableProvider is shared by the variable builder and the final
 * TypeNLookup conversion, so the variables created during solving are the ones converted at the
 * end. Solving limits are checked after solving, so hitting one throws even when a solution was
 * built.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    internal class TermListV44
    {
        private readonly DefinedTerms defined;

        /// <summary>
        /// Shared with the TypeVariableBuilder and with TypeNLookup.ConvertToTypeNVariables, so
        /// both work against the same variable sequence.
        /// </summary>
        private readonly TypeVariableProvider variableProvider = new TypeVariableProvider();

        internal Dictionary<MathInfo, MathInfo> DotTypeNLookup { get; set; }

        internal TypeSolutionSettings SolutionSettings { get; private set; }

        internal TypeVariableSolutionV44 BaseSolution { get; private set; }

        internal TypeSolution Solution { get; private set; }

        internal MathInfo Expr;

        internal Dictionary<MathInfo, GenericType> GenericTypes
        {
            get { return defined.GenericTypes; }
        }

        internal TermListV44(MathInfo expr, ITypeComparer typeComparer, TypeInferenceConfig parentConfig)
        {
            var config = new TypeInferenceConfig(parentConfig);

            Expr = expr;
            var variableBuilder = new TypeVariableBuilder(variableProvider);
            defined = new DefinedTerms(expr, config.RequiredType, variableBuilder, typeComparer);

            // When type definitions are already marked done, no solving happens and BaseSolution,
            // SolutionSettings, Solution and DotTypeNLookup stay null.
            if (!config.Done(TypeInferenceProcessing.TypeDefinitions))
            {
                BaseSolution = new TypeVariableSolutionV44(defined, variableProvider, config, typeComparer);

                // If Build fails, Solution stays null, but the limit checks below still run.
                if (BaseSolution.Build(defined))
                {
                    var data = BaseSolution.GetData();
                    SolutionSettings = new TypeSolutionSettings(data, defined.Values, typeComparer);
                    SolutionSettings.FinalizeTypeErrors(data.OriginalPairsList, typeComparer);
                    // Must follow FinalizeTypeErrors so that the finalized TypeSettings values are
                    // the ones copied into TypeSettingsAll.
                    UpdateAllSolutionSettings();

                    BuildTypeSolution(SolutionSettings.TypeSettings, defined.RequiredDefinedType, typeComparer);
                }

                if (config.Limits.OrderSubstitutionCount >= TypeInferencerLimits.MaxOrderSubstitution)
                    throw new SymTimeoutException(string.Format("Order substitution reached maximum allowed {0}",
                                                                expr.ToString()));
                if (config.Limits.CurrentStepIndex >= TypeInferencerLimits.MaxStepIndex)
                    throw new SymTimeoutException(string.Format("Type inference steps reached maximum allowed {0}",
                                                                expr.ToString()));
            }
        }

        /// <summary>
        /// Only overwrites entries already present in TypeSettingsAll; keys found only in
        /// TypeSettings are not added.
        /// </summary>
        private void UpdateAllSolutionSettings()
        {
            foreach (var type in SolutionSettings.TypeSettings.Keys)
                if (SolutionSettings.TypeSettingsAll.ContainsKey(type))
                    SolutionSettings.TypeSettingsAll[type] = SolutionSettings.TypeSettings[type];
        }

        private void BuildTypeSolution(SymSettingList solution, DefinedType requiredDefinedType, ITypeComparer typeComparer)
        {
            if (requiredDefinedType == null)
                requiredDefinedType = new DefinedType(Predefined.TypeObject);

            var assignedType = BuildAssignedType(requiredDefinedType.UniqueType, solution, typeComparer);

            // Keyed by expression ID; Dictionary.Add throws if two nodes in the tree share an ID.
            var assignedTypes = new Dictionary<int, TypeResult>();
            BuildTypeResults(Expr, assignedType, assignedTypes, solution, typeComparer);

            // Needs assignedTypes fully filled first, because it indexes assignedTypes by every
            // node's ID.
            SetMostSpecificType(Expr, assignedTypes, typeComparer);
            DotTypeNLookup = TypeNLookup.ConvertToTypeNVariables(assignedTypes, variableProvider, typeComparer);
            Solution = new TypeSolution(assignedTypes);
        }

        /// <summary>
        /// Works bottom-up, so children are narrowed before their parent is examined. Explicit
        /// child types are combined into a TypeUnion, and children with a null Type are skipped. A
        /// single non-explicit child blocks narrowing of the parent. Only a List-typed parent whose
        /// definition is not a DeclaredObjectDefinition is replaced.
        /// </summary>
        private void SetMostSpecificType(MathInfo expr, Dictionary<int, TypeResult> assignedTypes, ITypeComparer typeComparer)
        {
            var explicitTypesFound = true;
            MathInfo combinedType = null;
            foreach (var param in expr.Parameters)
            {
                SetMostSpecificType(param, assignedTypes, typeComparer);
                var paramTypeResult = assignedTypes[param.ID];
                if (paramTypeResult.Type != null)
                {
                    if (!IsExplicitType(paramTypeResult.Type, typeComparer))
                        explicitTypesFound = false;
                    else if (combinedType == null)
                        combinedType = paramTypeResult.Type;
                    else
                    {
                        var types = MathCommon.GetParameters(combinedType, paramTypeResult.Type);
                        combinedType = typeComparer.EvaluateType(new MathInfo(NamesCore.TypeUnion, types, null, Predefined.TypeType, typeComparer));
                    }
                }
            }
            // A leaf, or a node whose children give no explicit type, keeps its assigned type.
            if (expr.ParameterCount > 0 && combinedType != null)
            {
                var exprTypeResult = assignedTypes[expr.ID];
                if (exprTypeResult.Type != null)
                    if (!(exprTypeResult.ObjectDefinition is DeclaredObjectDefinition))
                        if (explicitTypesFound && exprTypeResult.Type.NameID == NamesCode.List)
                        {
                            var mostSpecific = GetMostSpecific(exprTypeResult.Type, combinedType, typeComparer);
                            if (mostSpecific != null)
                                exprTypeResult.Type = mostSpecific;
                        }
            }
        }

        /// <summary>
        /// A List or an old dot-U variable is not explicit. A map type is explicit only if every
        /// parameter is explicit, checked recursively. Any other type counts as explicit.
        /// </summary>
        private bool IsExplicitType(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            var isExplicit = true;
            if (typeExpr.NameID == NamesCode.List)
                isExplicit = false;
            else if (TypeVariableProvider.IsDotUVariableOld(typeExpr))
                isExplicit = false;
            else
            {
                // this should be a map type, i.e. (Object, Object) -> Object
                // verify the domain has no list types or dot t types
                if (typeComparer.IsMapTri(typeExpr) == TriState.Yes)  // (Object, Object) -> Object
                   foreach (var param in typeExpr.Parameters)
                       if (!IsExplicitType(param, typeComparer))
                           isExplicit = false;
            }

            return isExplicit;
        }

        /// <summary>
        /// Picks, among the list's members, those the union is definitely a subtype of, keeping the
        /// narrowest one. For List(Object, Number) with union Number, Object is taken first. Number
        /// then replaces it because Number is a subtype of Object.
        /// </summary>
        private MathInfo GetMostSpecific(MathInfo typeExpr, MathInfo unionType, ITypeComparer typeComparer)
        {
            MathInfo mostSpecific = null;
            foreach (var param in typeExpr.Parameters)
            {
                // Only TriState.Yes qualifies; an undetermined answer does not count.
                if (typeComparer.IsSubTypeTri(unionType, param) == TriState.Yes)
                {
                    if (mostSpecific == null)
                        mostSpecific = param;
                    else
                    {
                        if (typeComparer.IsSubTypeTri(param, mostSpecific) == TriState.Yes)
                            mostSpecific = param;
                    }
                }
            }
            // Null when no member covers the union, and the caller then leaves the type unchanged.
            return mostSpecific;
        }

        /// <summary>
        /// Works top-down, adding the parent's result before recursing into its children. Each
        /// child's required type comes from the parent's defined types.
        /// </summary>
        private void BuildTypeResults(MathInfo expr, MathInfo requiredType, Dictionary<int, TypeResult> assignedTypes, 
                                      SymSettingList solution, ITypeComparer typeComparer)
        {
            var termInfo = defined[expr.ID];
            var type = solution[termInfo.DefinedTypes.ResultType.UniqueType];
            var definition = termInfo.SelectObjectDefinition(expr, type, typeComparer);
            var typeResult = new TypeResult(type, expr.NameID, definition);
            if (!TypeFunctions.IsListCompatible(typeResult.Type, requiredType, typeComparer))
                typeResult.ErrorMessage = new TypeErrorMessage(requiredType);

            // Set after the list-compatibility check, so an object definition error replaces any
            // type error message.
            if (termInfo.HasObjectDefinitionError)
                typeResult.ErrorMessage = new ObjectDefinitionErrorMessage(expr.ParameterCount);

            assignedTypes.Add(expr.ID, typeResult);

            // MathInfo parameters are 1-based, while DefinedTypes is indexed from 0, hence i - 1.
            for (var i = 1; i <= expr.ParameterCount; i++)
            {
                var param = expr.Parameter(i);
                var parameterType = GetRequiredType(i - 1, termInfo, solution);
                BuildTypeResults(param, parameterType, assignedTypes, solution, typeComparer);
            }
        }

        /// <summary>
        /// Parameters beyond the term's defined types require Object. For example, with 2 defined
        /// types and 3 parameters, index 2 falls through to Predefined.TypeObject.
        /// </summary>
        private static MathInfo GetRequiredType(int paramIndex, TermTypeInfo term, SymSettingList solution)
        {
            var parameterType = Predefined.TypeObject;
            if (term.DefinedTypes.Count > paramIndex)
            {
                var requiredType = term.DefinedTypes.Types.ElementAt(paramIndex);
                parameterType = solution[requiredType.UniqueType];
            }
            return parameterType;
        }

        /// <summary>
        /// Builds the assigned type using solution list.  If the type depends on a type variable, 
        /// it is substituted with the assigned type, else it is kept.
        /// </summary>
        private MathInfo BuildAssignedType(MathInfo typeExpr, SymSettingList solution, ITypeComparer typeComparer)
        {
            // Steps are tried in order: return an expression with no type variables unchanged,
            // then return an exact solution entry. Otherwise rename solved map-type variables and
            // finally apply the general substitutions.
            if (!typeExpr.ContainsTypeVariables)
                return typeExpr;

            if (solution.ContainsKey(typeExpr))
                return solution[typeExpr];

            // need to rename dot param type list for type object
            // i.e. rename  @x.PATH to object
            foreach (var mapType in GetMapTypeVariables(typeExpr))
            {
                if (solution.ContainsKey(mapType))
                {
                    var dotType = solution[mapType];
                    // The rename goes by name ID only, so the map variable takes the name of its
                    // solved type while keeping its own parameters.
                    typeExpr = typeExpr.Rename(mapType.NameID, dotType.NameID);
                    if (typeExpr == null)
                        throw new System.Exception("Unexpected null");
                }
            }

            return solution.MakeSubstitutions(typeExpr, true, typeComparer);
        }

        /// <summary>
        /// Walks the expression depth-first, visiting a node before its parameters. Each map type
        /// variable is yielded in the form ReplaceParameterAndType(null, its ExpressionType) gives;
        /// that form is what BuildAssignedType looks up as a solution key.
        /// </summary>
        private IEnumerable<MathInfo> GetMapTypeVariables(MathInfo typeExpr)
        {
            // find all @t variables
            if (TypeFunctions.IsMapTypeVariable(typeExpr))
                yield return typeExpr.ReplaceParameterAndType(null, typeExpr.ExpressionType);

            foreach (var param in typeExpr.Parameters)
                foreach (var mapType in GetMapTypeVariables(param))
                    yield return mapType;
        }

        /// <summary>
        /// Looks the term up by the expression's ID, so the expression must be a node of the tree
        /// this instance was built from.
        /// </summary>
        public TermTypeInfo Get(MathInfo expr)
        {
            return defined[expr.ID];
        }
    }
}
