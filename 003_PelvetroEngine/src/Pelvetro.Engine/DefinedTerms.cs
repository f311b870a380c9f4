/*
 * Builds the type bookkeeping for one expression tree before type inference runs. The constructor
 * calls four steps in a fixed order. It first turns an optional required result type into a
 * DefinedType whose type variables are renamed to unique generic types. It then walks the tree and
 * records one TermTypeInfo per node ID, linking repeated variable names back to their first
 * occurrence. Next it allocates generic types for variables whose type is still undefined. Finally
 * it fills in any unique types still missing. The generic type table is the one owned by the
 * TypeVariableBuilder, so entries added here are shared with it.
 */
using System.Collections.Generic;
using System.Linq;
using static Pelvetro.Engine.MathCommon;

namespace Pelvetro.Engine
{
    internal class DefinedTerms
    {
        /// <summary>
        /// Returns the builder's own dictionary, not a copy, so every Add below changes the
        /// builder's state as well.
        /// </summary>
        internal Dictionary<MathInfo, GenericType> GenericTypes { get { return genericBuilder.GenericTypes; } }
        internal DefinedType RequiredDefinedType { get; private set; }
        internal MathInfo Expression { get; private set; }
        private readonly TypeVariableBuilder genericBuilder;

        /// <summary>
        /// Keyed by MathInfo.ID, so each node of the tree must have a distinct ID or Add throws.
        /// </summary>
        private readonly Dictionary<int, TermTypeInfo> definedTerms = new Dictionary<int, TermTypeInfo>();
        /// <summary>
        /// Maps a variable's key token (see GetVariableTerm) to the record of all its occurrences.
        /// </summary>
        private readonly Dictionary<MathInfo, VariableTermInfo> variableObjects = new Dictionary<MathInfo, VariableTermInfo>();

        internal DefinedTerms(MathInfo expr, MathInfo requiredType, TypeVariableBuilder genericBuilder, ITypeComparer typeComparer)
        {
            this.genericBuilder = genericBuilder;
            Expression = expr;
            // Object, null and bare type-variable requirements put no constraint on the result, so
            // RequiredDefinedType stays null for them.
            if (requiredType != null && !requiredType.IsSameAs(Predefined.TypeObject) && !requiredType.IsTypeVariable)
            {
                // This must run before BuildTerms so that the generic types of the required type
                // are already in GenericTypes.
                RequiredDefinedType = BuildRequiredGenericType(requiredType, typeComparer);
            }
            BuildTerms(expr, null, 0, 0, typeComparer);

            // The undefined-variable pass needs the full variableObjects map, which exists only
            // after BuildTerms has walked the whole tree.
            BuildGenericTypesForUndefinedTerms(typeComparer);
            // This runs last because it throws on any defined type still lacking a unique type
            // after the earlier passes.
            SetUniqueTypesInDefinedTypes();
        }

        internal IEnumerable<TermTypeInfo> Values { get { return definedTerms.Values; } }

        internal TermTypeInfo this[int id]
        {
            get { return definedTerms[id]; }
        }

        internal DefinedType BuildRequiredGenericType(MathInfo requiredType, ITypeComparer typeComparer)
        {
            // specList maps each original type variable to its fresh unique type and is the
            // substitution applied at the end.
            var specList = new SymSettingList(true);
            var type = new DefinedType(requiredType, typeComparer);
            if (type.ChildDefinedTypes != null)
            {
                foreach (var child in type.ChildDefinedTypes.All())
                {
                    if (child.Category == TypeCategory.TypeVariable ||
                        child.Category == TypeCategory.GenericType)
                    {
                        // A variable that appears twice in the required type gets a single
                        // GenericType, so both positions are renamed to the same unique type.
                        if (!specList.ContainsKey(child.OriginalType))
                        {
                            var genType = new GenericType(child, genericBuilder.VariableProvider, false);
                            specList.Add(genType.OriginalType, genType.UniqueType);
                            // This throws if the unique type is already a key, for example one
                            // added to the shared builder table earlier.
                            GenericTypes.Add(genType.UniqueType, genType);
                        }
                    }
                }
            }
            // This rewrites the whole DefinedType tree, so each child's UniqueType uses the
            // renamed variables.
            type.SetTypeVariables(specList, typeComparer);
            return type;
        }

        private void BuildTerms(MathInfo expr, TermTypeInfo parent, int paramIndex, int level, ITypeComparer typeComparer)
        {
            TermTypeInfo termInfo;
            // A non-null token means the node is treated as a variable whose occurrences must be
            // tied together.
            MathInfo variableToken = GetVariableTerm(expr, typeComparer);
            if (variableToken != null)
            {
                variableObjects.TryGetValue(variableToken, out VariableTermInfo variableInfo);
                if (variableInfo != null)
                {
                    // A repeat occurrence is linked to the first one instead of getting its own
                    // type information from the builder.
                    termInfo = BuildTermOccurrence(expr, variableInfo.First, parent, paramIndex, level, typeComparer);
                    variableInfo.AddOccurence(termInfo);
                }
                else
                {
                    // A first occurrence is built like BuildTerm with isVariable true, and it also
                    // starts the occurrence record for later matches.
                    termInfo = new TermTypeInfo(expr, parent, paramIndex, genericBuilder, true, level, typeComparer);
                    definedTerms.Add(expr.ID, termInfo);
                    variableInfo = new VariableTermInfo(termInfo);
                    variableObjects.Add(variableToken, variableInfo);

                    // Parameters are 1-based, and each child sits one level deeper than its
                    // parent.
                    for (int i = 1; i <= expr.ParameterCount; ++i)
                    {
                        BuildTerms(expr.Parameter(i), termInfo, i, level + 1, typeComparer);
                    }
                }
            }
            else
            {
                termInfo = BuildTerm(expr, parent, false, paramIndex, level, typeComparer);
            }
        }

        private TermTypeInfo BuildTermOccurrence(MathInfo expr, TermTypeInfo firstOccurrence, TermTypeInfo parent, int paramIndex, int level, ITypeComparer typeComparer)
        {
            // This constructor takes the first occurrence instead of the generic builder, so the
            // occurrence shares that term's typing.
            var termInfo = new TermTypeInfo(expr, firstOccurrence, parent, paramIndex, level);
            definedTerms.Add(expr.ID, termInfo);
            for (int i = 1; i <= expr.ParameterCount; ++i)
            {
                BuildTerms(expr.Parameter(i), termInfo, i, level + 1, typeComparer);
            }

            return termInfo;
        }

        private TermTypeInfo BuildTerm(MathInfo expr, TermTypeInfo parent, bool isVariable, int paramIndex, int level, ITypeComparer typeComparer)
        {
            TermTypeInfo termInfo = new TermTypeInfo(expr, parent, paramIndex, genericBuilder, isVariable, level, typeComparer);
            definedTerms.Add(expr.ID, termInfo);
            for (int i = 1; i <= expr.ParameterCount; ++i)
            {
                BuildTerms(expr.Parameter(i), termInfo, i, level + 1, typeComparer);
            }

            return termInfo;
        }

        public MathInfo GetVariableTerm(MathInfo expr, ITypeComparer typeComparer)
        {
            // If the name has no object definitions, or none consistent with this node, the result
            // is a new token built from the name alone with type TypeNone. That token is the key,
            // so the term counts as a variable.
            IObjectTypeList objDefList = typeComparer.GetObjectDefinitionList(expr.NameID);
            if (objDefList == null ||
                objDefList.ConsistentObjectDefinitions(expr, false).FirstOrDefault() == null)
            {
                return new MathInfo(expr.NameID, null, null, Predefined.TypeNone, typeComparer);
            }

            // Nodes in the "VariableArrays" namespace are always variables, whatever their
            // definitions say.
            if (expr.Namespace == "VariableArrays")
            {
                return expr;
            }

            if (HasIsVariableProperty(objDefList))
            {
                return expr;
            }

            // Null means the name is defined and no definition is marked IsVariable, so BuildTerms
            // treats the node as an ordinary term.
            return null;
        }

        internal static bool HasIsVariableProperty(IObjectTypeList objDefList)
        {
            return objDefList != null &&
                objDefList.Items.FirstOrDefault(item => item.IsVariable) != null;
        }

        private void SetUniqueTypesInDefinedTypes()
        {
            foreach (var defTerm in definedTerms.Values)
            {
                foreach (var defType in defTerm.DefinedTypes.All())
                {
                    // Variable terms have all their defined types reset. Other terms keep any
                    // unique type set during construction and only fill the gaps.
                    if (defTerm.IsVariableTerm || defType.UniqueType == null)
                    {
                        switch (defType.Category)
                        {
                            case TypeCategory.ExplicitType:
                            case TypeCategory.TypeVariable:
                            case TypeCategory.TypeMultipleVariable:
                            case TypeCategory.UndefinedVariable:
                            case TypeCategory.MapType:
                            case TypeCategory.Compound:
                                defType.UniqueType = defType.OriginalType;
                                break;
                            // GenericType, TypeFunction, ResultType, Map and TypeLocationVariable
                            // are not copied here. They must already carry a unique type, or the
                            // check below throws.
                            default:
                                break;
                        }
                        if (defType.UniqueType == null)
                        {
                            throw new System.Exception("Null unique type");
                        }
                    }
                }
            }
        }

        private void BuildGenericTypesForUndefinedTerms(ITypeComparer typeComparer)
        {
            // Not able to determine type starting from the outermost function as the return value, so a new generic type is allocated.
            foreach (var varTerm in variableObjects.Values)
            {
                if (varTerm.IsUndefined)
                {
                    varTerm.BuildTypeDefinition(genericBuilder.VariableProvider, typeComparer);
                    // Distinct stops the same variable being added twice within one term. The
                    // ContainsKey check guards against entries made by other terms or by the
                    // required type.
                    foreach (var typeVar in TypeFunctions.GetTypeVariables(varTerm.TypeDefinition).Distinct())
                    {
                        if (!GenericTypes.ContainsKey(typeVar) && !typeVar.IsMapTypeVariable)
                        {
                            var genericType = new GenericType(new DefinedType(typeVar, typeComparer), genericBuilder.VariableProvider);
                            GenericTypes.Add(genericType.UniqueType, genericType);
                        }
                    }
                    // Map type variables are skipped in the loop above and are registered here
                    // under the Map category instead.
                    foreach (var mapTypeVar in TypeFunctions.GetMapTypeVariables(varTerm.TypeDefinition).Distinct())
                    {
                        if (!GenericTypes.ContainsKey(mapTypeVar))
                        {
                            var genericType = new GenericType(mapTypeVar, TypeCategory.Map, mapTypeVar, typeComparer, null);
                            GenericTypes.Add(genericType.UniqueType, genericType);
                        }
                    }
                }
            }
        }
    }
}
