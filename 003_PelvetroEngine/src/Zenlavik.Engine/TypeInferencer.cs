/*
 * Builds the typing state for one expression. Every node of the expression tree gets a
 * TermTypeInfo keyed by its ID, and each later occurrence of a variable is linked to the first one
 * through a VariableTermInfo. The constructor runs the passes in a fixed order: it turns the
 * required type into generic types, walks the tree, gives undefined variables generic types for
 * their inferred type variables, and then fills in unique types. Generic types go into the
 * dictionary owned by the shared TypeVariableBuilder, so all passes add to one place and a
 * repeated key makes Add throw.
 */
using Pelvetro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
	internal class DefinedTerms
    {
        private readonly TypeVariableBuilder genericBuilder;
        /// <summary>
        /// Keyed by expression node ID; Add throws if two nodes share an ID, and the indexer throws
        /// for an ID that is not present.
        /// </summary>
        private readonly Dictionary<int, TermTypeInfo> definedTerms = [];
        /// <summary>
        /// Maps a variable key from GetVariableTerm to the record of all occurrences of that
        /// variable.
        /// </summary>
        private readonly Dictionary<MathInfo, VariableTermInfo> variableObjects = [];

        internal Dictionary<MathInfo, GenericType> GenericTypes { get { return genericBuilder.GenericTypes; } }
        internal DefinedType RequiredDefinedType { get; private set; }
        internal MathInfo Expression { get; private set; }

        internal DefinedTerms(MathInfo expr, MathInfo requiredType, 
            TypeVariableBuilder genericBuilder, ITypeComparer typeComparer)
        {
            this.genericBuilder = genericBuilder;
            Expression = expr;

            // No required type is built for a missing requirement, the object type or a bare type
            // variable, and in those cases RequiredDefinedType stays null.
            if (requiredType != null && !requiredType.IsSameAs(Predefined.TypeObject) && !requiredType.IsTypeVariable)
            {
                RequiredDefinedType = BuildRequiredGenericType(requiredType, typeComparer);
            }
            BuildTerms(expr, null, 0, 0, typeComparer);
            // This pass needs variableObjects, which BuildTerms filled, and must run before
            // SetUniqueTypesInDefinedTypes, which throws on any type still lacking a unique type.
            BuildGenericTypesForUndefinedTerms(typeComparer);
            SetUniqueTypesInDefinedTypes();
        }

        internal IEnumerable<TermTypeInfo> Values { get { return definedTerms.Values; } }

        internal TermTypeInfo this[int id] { get { return definedTerms[id]; } }

        internal DefinedType BuildRequiredGenericType(MathInfo requiredType, ITypeComparer typeComparer)
        {
            // Collects pairs of original type variable and fresh unique variable, which the
            // substitution at the end applies.
            var variableList = new SymSettingList(true);
            var requiredDefinedType = new DefinedType(requiredType, typeComparer);
            if (requiredDefinedType.ChildDefinedTypes != null)
            {
                foreach (DefinedType type in requiredDefinedType.ChildDefinedTypes.All())
                {
                    if (type.Category == TypeCategory.TypeVariable || type.Category == TypeCategory.GenericType)
                    {
                        // Only the first child with a given original variable creates a
                        // GenericType, so repeats of that variable share one unique variable.
                        if (!variableList.ContainsKey(type.OriginalType))
                        {
                            var genericType = new GenericType(type, genericBuilder.VariableProvider, false);
                            variableList.Add(genericType.OriginalType, genericType.UniqueType);
                            GenericTypes.Add(genericType.UniqueType, genericType);
                        }
                    }
                }
            }
            // Rewrites the required type and all its children from the original variables to the
            // fresh ones.
            requiredDefinedType.SetTypeVariables(variableList, typeComparer);
            return requiredDefinedType;
        }

        private void BuildTerms(MathInfo expr, TermTypeInfo parent, int paramIndex, int level, ITypeComparer typeComparer)
        {
            MathInfo variable = GetVariableTerm(expr, typeComparer);
            TermTypeInfo termInfo;

            if (variable != null)
            {
                // TryGetValue leaves variableInfo null when this is the variable's first
                // occurrence.
                variableObjects.TryGetValue(variable, out VariableTermInfo variableInfo);
                if (variableInfo != null)
                {
                    // A later occurrence is linked to the first one instead of being typed on its
                    // own, then added to the variable's list of occurrences.
                    termInfo = BuildTermOccurrence(expr, variableInfo.First, parent, paramIndex, level, typeComparer);
                    variableInfo.AddOccurence(termInfo);
                }
                else
                {
                    termInfo = new TermTypeInfo(expr, parent, paramIndex, genericBuilder, true, level, typeComparer);
                    definedTerms.Add(expr.ID, termInfo);
                    variableInfo = new VariableTermInfo(termInfo);
                    variableObjects.Add(variable, variableInfo);
                    // Parameters are numbered from 1, and each child records its parent and index
                    // one level deeper.
                    for (int i = 1; i <= expr.ParameterCount; i++)
                    {
                        BuildTerms(expr.Parameter(i), termInfo, i, level + 1, typeComparer);
                    }
                }
            }
            else // Not variable
            {
                BuildTerm(expr, parent, false, paramIndex, level, typeComparer);
            }
        }

        private TermTypeInfo BuildTermOccurrence(MathInfo expr, TermTypeInfo firstOccurrence, TermTypeInfo parent, 
                                        int paramIndex, int level, ITypeComparer typeComparer)
        {
            // Unlike BuildTerm, this TermTypeInfo is built from the first occurrence and takes
            // neither the builder nor the comparer.
            var thisTermInfo = new TermTypeInfo(expr, firstOccurrence, parent, paramIndex, level);
            definedTerms.Add(expr.ID, thisTermInfo);

            for (int i = 1; i <= expr.ParameterCount; i++)
            {
                BuildTerms(expr.Parameter(i), thisTermInfo, i, level + 1, typeComparer);
            }
            return thisTermInfo;
        }

        private TermTypeInfo BuildTerm(MathInfo expr, TermTypeInfo parent, bool isVariable, 
                                        int paramIndex, int level, ITypeComparer typeComparer)
        {
            var thisTermInfo = new TermTypeInfo(expr, parent, paramIndex, genericBuilder, isVariable, level, typeComparer);
            definedTerms.Add(expr.ID, thisTermInfo);

            for (int i = 1; i <= expr.ParameterCount; i++)
            {
                BuildTerms(expr.Parameter(i), thisTermInfo, i, level + 1, typeComparer);
            }
            return thisTermInfo;
        }

        public MathInfo GetVariableTerm(MathInfo expr, ITypeComparer typeComparer)
        {
            IObjectTypeList objTypeList = typeComparer.GetObjectDefinitionList(expr.NameID);
            // Undefined variable?
            if (objTypeList == null || objTypeList.ConsistentObjectDefinitions(expr, false).FirstOrDefault() == null)
            {
                // An undefined name gets a key built from its NameID alone, with no parameters or
                // properties and type None, so the key carries the name but none of the arguments.
                return new MathInfo(expr.NameID, (IEnumerable<MathInfo>)null, (IEnumerable<IProperty>)null, Predefined.TypeNone, typeComparer);
            }
            // Names in the VariableArrays namespace are variables
            if (expr.Namespace == "VariableArrays") return expr;
            // Object has the IsVariable property
            if (HasIsVariableProperty(objTypeList)) return expr;

            // Null marks a defined, non-variable name, which BuildTerms handles as an ordinary
            // term.
            return null;
        }

        internal static bool HasIsVariableProperty(IObjectTypeList objTypeList)
        {
            if (objTypeList != null)
            {
                // One definition with IsVariable set is enough, even if other definitions for the
                // same name lack it.
                var propertyObject = objTypeList.Items.FirstOrDefault(item => item.IsVariable);
                if (propertyObject != null) return true;
            }
            return false;
        }

        private void SetUniqueTypesInDefinedTypes()
        {
            foreach (var termInfo in definedTerms.Values)
            {
                foreach (var type in termInfo.DefinedTypes.All())
                {
                    // For variable terms, every listed category is reset to its original; for
                    // other terms, only types still unset are filled.
                    if (termInfo.IsVariableTerm || type.UniqueType == null)  // Copy only (for term occurrence) or must be set for non-variable term
                    {
                        // Only these categories can take their original expression as unique type;
                        // generic, result, Map, type-function and location types must already
                        // carry one, or the check below throws.
                        switch (type.Category)
                        {
                            case TypeCategory.ExplicitType:
                            case TypeCategory.TypeVariable:
                            case TypeCategory.TypeMultipleVariable:
                            case TypeCategory.UndefinedVariable:
                            case TypeCategory.MapType:
                            case TypeCategory.Compound:
                                type.UniqueType = type.OriginalType;
                                break;
                        }
                        if (type.UniqueType == null) throw new Exception("Null unique type");
                    }
                }
            }
        }

        private void BuildGenericTypesForUndefinedTerms(ITypeComparer typeComparer)
        {
            foreach (var termInfo in variableObjects.Values)
            {
                // Only variables with no consistent definition get an inferred type definition and
                // generic types here.
                if (termInfo.IsUndefined) // Undefined variable 
                {
                    termInfo.BuildTypeDefinition(genericBuilder.VariableProvider, typeComparer);
                    // Distinct drops repeats within one definition, and ContainsKey skips
                    // variables already registered by the required type or by earlier variables.
                    foreach (var type in TypeFunctions.GetTypeVariables(termInfo.TypeDefinition).Distinct())
                    {
                        if (!GenericTypes.ContainsKey(type))
                        {
                            // Map type variables are skipped here and handled by the next loop
                            // with the Map category.
                            if (!type.IsMapTypeVariable)
                            {
                                var genericType = new GenericType(new DefinedType(type, typeComparer), genericBuilder.VariableProvider);
                                GenericTypes.Add(genericType.UniqueType, genericType); 
                            }
                        }
                    }
                    // Handle Map variable
                    foreach (var mapVariable in TypeFunctions.GetMapTypeVariables(termInfo.TypeDefinition).Distinct())
                    {
                        if (!GenericTypes.ContainsKey(mapVariable))
                        {
                            // The map variable serves as both the original and the unique type,
                            // and the last argument is passed as null.
                            var genericType = new GenericType(mapVariable, TypeCategory.Map, mapVariable, typeComparer, null);
                            GenericTypes.Add(genericType.UniqueType, genericType);
                        }
                    }
                }
            }        
        }
    }
}
