/*
 * Runs type inference over an expression tree and records a type result for each node. The
 * constructor builds the defined terms and then, unless type definitions are already marked done
 * in the config, builds a base type-variable solution. If that build succeeds, it finalizes the
 * settings and type errors and copies the settings into the all-settings map. It then walks the
 * tree to build per-node results, narrows list types, and converts the results into the
 * type-variable lookup. Afterwards two configured limits are checked, and a timeout exception is
 * thrown when either has been reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    internal class TermListV45
    {
        private readonly DefinedTerms defined;
        /// <summary>
        /// One provider is shared by the variable builder, the base solution and the TypeN
        /// conversion, so variables created while building are the ones later converted.
        /// </summary>
        private readonly TypeVariableProvider variableProvider = new TypeVariableProvider();

        internal MathInfo Expr;

        internal Dictionary<MathInfo, MathInfo> DotTypeNLookup { get; set; }
        internal TypeSolutionSettings SolutionSettings { get; private set; }

        internal TypeVariableSolutionV45 BaseSolution { get; private set; }

        internal TypeSolution Solution { get; private set; }

        internal Dictionary<MathInfo, GenericType> GenericTypes => defined.GenericTypes;

        internal TermListV45(MathInfo expr, ITypeComparer typeComparer, TypeInferenceConfig config)
        {
            Expr = expr;
            TypeVariableBuilder variableBuilder = new(variableProvider);
            defined = new DefinedTerms(expr, config.RequiredType, variableBuilder, typeComparer);
            // When type definitions are already done, BaseSolution, SolutionSettings, Solution and
            // DotTypeNLookup all stay null.
            if (!config.Done(TypeInferenceProcessing.TypeDefinitions))
            {
                BaseSolution = new TypeVariableSolutionV45(defined, variableProvider, config, typeComparer);
                if (BaseSolution.Build(defined))
                {
                    TypeData data = BaseSolution.GetData();
                    SolutionSettings = new TypeSolutionSettings(data, defined.Values, typeComparer);
                    SolutionSettings.FinalizeTypeErrors(data.OriginalPairsList, typeComparer);
                    UpdateAllSolutionSettings();
                    BuildTypeSolution(SolutionSettings.TypeSettings, defined.RequiredDefinedType, typeComparer);
                }
                // The limits are checked whether or not Build succeeded, so a failed build still
                // throws once a counter has reached its maximum.
                if (config.Limits.OrderSubstitutionCount >= TypeInferencerLimits.MaxOrderSubstitution)
                {
                    throw new SymTimeoutException("Order substitution reached maximum allowed");
                }
                if (config.Limits.CurrentStepIndex >= TypeInferencerLimits.MaxStepIndex)
                {
                    throw new SymTimeoutException("Type inference steps reached maximum allowed");
                }
            }
        }

        /// <summary>
        /// An entry is overwritten only if its key already exists in TypeSettingsAll; keys found
        /// only in TypeSettings are not added.
        /// </summary>
        private void UpdateAllSolutionSettings()
        {
            foreach (MathInfo key in SolutionSettings.TypeSettings.Keys)
            {
                if (SolutionSettings.TypeSettingsAll.ContainsKey(key))
                {
                    SolutionSettings.TypeSettingsAll[key] = SolutionSettings.TypeSettings[key];
                }
            }
        }

        private void BuildTypeSolution(SymSettingList solution, DefinedType requiredDefinedType, ITypeComparer typeComparer)
        {
            // Without a required type the root is checked against object.
            requiredDefinedType ??= new DefinedType(Predefined.TypeObject);
            MathInfo assignedType = BuildAssignedType(requiredDefinedType.UniqueType, solution, typeComparer);
            Dictionary<int, TypeResult> results = new();
            // Results must exist for every node before SetMostSpecificType runs, because it reads
            // each node and each parameter from the dictionary by ID.
            BuildTypeResults(Expr, assignedType, results, solution, typeComparer);
            SetMostSpecificType(Expr, results, typeComparer);
            DotTypeNLookup = TypeNLookup.ConvertToTypeNVariables(results, variableProvider, typeComparer);
            Solution = new TypeSolution(results);
        }

        /// <summary>
        /// Post-order: children are narrowed first, and then their explicit types are folded into a
        /// union through EvaluateType. Parameters with a null type are ignored entirely. The node's
        /// type is changed only if every typed parameter is explicit, the node's type is a List,
        /// and its object definition is not a DeclaredObjectDefinition. For example, explicit child
        /// types A and B give mostSpecific = union(A,B), and a List(X,Y) node becomes whichever of
        /// X or Y GetMostSpecific picks.
        /// </summary>
        private void SetMostSpecificType(MathInfo expr, Dictionary<int, TypeResult> assignedTypes, ITypeComparer typeComparer)
        {
            bool isAllExplicitType = true;
            MathInfo mostSpecific = null;
            foreach (MathInfo param in expr.Parameters)
            {
                SetMostSpecificType(param, assignedTypes, typeComparer);
                TypeResult paramTypeResult = assignedTypes[param.ID];
                if (paramTypeResult.Type != null)
                {
                    if (!IsExplicitType(paramTypeResult.Type, typeComparer))
                    {
                        isAllExplicitType = false;
                    }
                    else if (mostSpecific == null)
                    {
                        mostSpecific = paramTypeResult.Type;
                    }
                    else
                    {
                        var typeUnionParamters = MathCommon.GetParameters(mostSpecific, paramTypeResult.Type);
                        mostSpecific = typeComparer.EvaluateType(new MathInfo(NamesCore.TypeUnion, typeUnionParamters, null, Predefined.TypeType, typeComparer));
                    }
                }
            }
            if (expr.ParameterCount > 0 && mostSpecific != null)
            {
                TypeResult exprTypeResult = assignedTypes[expr.ID];
                if (exprTypeResult.Type != null && exprTypeResult.ObjectDefinition is not DeclaredObjectDefinition)
                {
                    if (isAllExplicitType && exprTypeResult.Type.NameID == NamesCode.List)
                    {
                        MathInfo list = GetMostSpecific(exprTypeResult.Type, mostSpecific, typeComparer);
                        if (list != null)
                        {
                            exprTypeResult.Type = list;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A type is explicit unless it is a List or an old dot-U variable, or it is a map with a
        /// non-explicit parameter at any depth; any other type counts as explicit.
        /// </summary>
        private bool IsExplicitType(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            bool isAllExplicit = true;
            if (typeExpr.NameID == NamesCode.List)
            {
                isAllExplicit = false;
            }
            else if (TypeVariableProvider.IsDotUVariableOld(typeExpr))
            {
                isAllExplicit = false;
            }
            else if (typeComparer.IsMapTri(typeExpr) == TriState.Yes)
            {
                foreach (MathInfo param in typeExpr.Parameters)
                {
                    if (!IsExplicitType(param, typeComparer))
                    {
                        isAllExplicit = false;
                    }
                }
            }
            return isAllExplicit;
        }

        /// <summary>
        /// Keeps the List parameter that the union is a subtype of, preferring a later qualifying
        /// parameter only when it is a subtype of the current pick. Returns null when no parameter
        /// qualifies, in which case the caller leaves the type unchanged.
        /// </summary>
        private MathInfo GetMostSpecific(MathInfo typeExpr, MathInfo unionType, ITypeComparer typeComparer)
        {
            MathInfo self = null;
            foreach (MathInfo param in typeExpr.Parameters)
            {
                if (typeComparer.IsSubTypeTri(unionType, param) == TriState.Yes)
                {
                    if (self == null)
                    {
                        self = param;
                    }
                    else if (typeComparer.IsSubTypeTri(param, self) == TriState.Yes)
                    {
                        self = param;
                    }
                }
            }
            return self;
        }

        /// <summary>
        /// Pre-order walk that adds the node's result before those of its children. Each child is
        /// checked against the type its parent's term defines at the child's zero-based position.
        /// </summary>
        private void BuildTypeResults(MathInfo expr, MathInfo requiredType, Dictionary<int, TypeResult> assignedTypes, SymSettingList solution, ITypeComparer typeComparer)
        {
            TermTypeInfo term = defined[expr.ID];
            MathInfo assignedType = solution[term.DefinedTypes.ResultType.UniqueType];
            IObjectDefinition definition = term.SelectObjectDefinition(expr, assignedType, typeComparer);
            TypeResult result = new(assignedType, expr.NameID, definition);
            if (!TypeFunctions.IsListCompatible(result.Type, requiredType, typeComparer))
            {
                result.ErrorMessage = new TypeErrorMessage(requiredType);
            }
            // An object-definition error is assigned after the type error, so it replaces any type
            // error on the same node.
            if (term.HasObjectDefinitionError)
            {
                result.ErrorMessage = new ObjectDefinitionErrorMessage(expr.ParameterCount);
            }
            // Dictionary.Add throws if two nodes in the tree share an ID.
            assignedTypes.Add(expr.ID, result);
            for (int iparam = 1; iparam <= expr.ParameterCount; iparam++)
            {
                MathInfo param = expr.Parameter(iparam);
                MathInfo paramRequiredType = GetRequiredType(iparam - 1, term, solution);
                BuildTypeResults(param, paramRequiredType, assignedTypes, solution, typeComparer);
            }
        }

        /// <summary>
        /// Positions beyond the term's defined types fall back to object; for example, with two
        /// defined types, index 2 gets object.
        /// </summary>
        private static MathInfo GetRequiredType(int paramIndex, TermTypeInfo term, SymSettingList solution)
        {
            MathInfo requiredType = Predefined.TypeObject;
            if (term.DefinedTypes.Count > paramIndex)
            {
                var param = term.DefinedTypes.Types.ElementAt(paramIndex);
                requiredType = solution[param.UniqueType];
            }
            return requiredType;
        }

        /// <summary>
        /// Tries three ways in turn: a type without variables is returned as is, then the solution
        /// is looked up directly, and otherwise each solved map type variable is renamed to its
        /// assigned name before the remaining substitutions are applied.
        /// </summary>
        private MathInfo BuildAssignedType(MathInfo typeExpr, SymSettingList solution, ITypeComparer typeComparer)
        {
            if (!typeExpr.ContainsTypeVariables)
            {
                return typeExpr;
            }
            if (solution.ContainsKey(typeExpr))
            {
                return solution[typeExpr];
            }
            foreach (MathInfo variable in GetMapTypeVariables(typeExpr))
            {
                if (solution.ContainsKey(variable))
                {
                    MathInfo assigned = solution[variable];
                    // Only the name ID is carried over from the assigned type, so its parameters
                    // are not copied into typeExpr here.
                    typeExpr = typeExpr.Rename(variable.NameID, assigned.NameID);
                    if (typeExpr == null)
                    {
                        throw new Exception("Unexpected null");
                    }
                }
            }
            return solution.MakeSubstitutions(typeExpr, true, typeComparer);
        }

        /// <summary>
        /// Lazily yields map type variables found anywhere in the tree. Recursion continues into
        /// parameters even after a match, so nested variables are yielded as well.
        /// </summary>
        private IEnumerable<MathInfo> GetMapTypeVariables(MathInfo typeExpr)
        {
            if (TypeFunctions.IsMapTypeVariable(typeExpr))
            {
                // The matched variable is yielded in the form built by ReplaceParameterAndType,
                // and that form is what BuildAssignedType looks up in the solution.
                yield return typeExpr.ReplaceParameterAndType(null, typeExpr.ExpressionType, null);
            }
            foreach (MathInfo param in typeExpr.Parameters)
            {
                foreach (MathInfo expected in GetMapTypeVariables(param))
                {
                    yield return expected;
                }
            }
        }

        /// <summary>
        /// The term is found by the expression's ID, so nodes sharing an ID map to the same term.
        /// </summary>
        public TermTypeInfo Get(MathInfo expr)
        {
            return defined[expr.ID];
        }
    }
}
