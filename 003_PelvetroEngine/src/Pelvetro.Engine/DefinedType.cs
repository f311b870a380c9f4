/*
 * Describes one type expression together with its category, its renamed "unique" form and, for
 * structured types, a list of child DefinedTypes. GetTypeCategory sorts a type expression into a
 * category by checking name IDs, parameter counts, object definitions and variable-name prefixes.
 * The constructors build a child list only for the structured categories. SetTypeVariables and
 * InitializeUniqueTypes then set UniqueType over the whole tree. Contains, DisplayTypeVariable and
 * ApplyDefaultValue walk the same tree to match, print or annotate type variables.
 */
using static Pelvetro.Engine.MathCommon;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    internal class DefinedType
    {
        /// <summary>
        /// Null for any category that has no child list; the constructors below decide which
        /// categories have one.
        /// </summary>
        internal DefinedTypeList ChildDefinedTypes;

        public static TypeCategory GetTypeCategory(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            if (typeExpr == null)
            {
                // A missing type is treated as explicit rather than throwing.
                return TypeCategory.ExplicitType;
            }
            int id = typeExpr.NameID;
            // The checks run in order and the first match wins, so the fixed-arity TypeLocation,
            // ResultType and To forms are recognised before any object definition is looked up.
            if (id == NamesCore.TypeLocation && typeExpr.ParameterCount == 2)
            {
                return TypeCategory.TypeLocationVariable;
            }
            if (id == NamesCore.ResultType && typeExpr.ParameterCount == 1)
            {
                return TypeCategory.ResultType;
            }
            if (id == NamesTypes.To && typeExpr.ParameterCount == 2)
            {
                return TypeCategory.MapType;
            }
            if (typeExpr.ContainsVariables && typeComparer.IsMapTri(typeExpr) == TriState.Yes)
            {
                return TypeCategory.MapType;
            }
            IObjectTypeList objList = typeComparer.GetObjectDefinitionList(id);
            if (objList != null)
            {
                // A definition typed TypeType is preferred, and the lookup falls back to the one
                // matching this expression.
                var obj = objList.GetObjectDefinition(Predefined.TypeType);
                obj = obj ?? objList.GetObjectDefinition(typeExpr);
                // Names with definitions are categorised further only when they are parameterised
                // and contain variables; otherwise they fall through to ExplicitType.
                if (typeExpr.ParameterCount > 0 && typeExpr.ContainsVariables)
                {
                    if (obj == null || !obj.IsType)
                    {
                        return TypeCategory.Compound;
                    }
                    return TypeCategory.TypeFunction;
                }
            }
            else
            {
                // A name with no definitions is classified by its prefix only if it lives in one
                // of these two namespaces.
                if (NameList.GetNamespaceName(id) == "Variables" ||
                    NameList.GetNamespaceName(id) == "TypeVariables")
                {
                    return GetVariableCategory(typeExpr);
                }
            }
            return TypeCategory.ExplicitType;
        }

        public static TypeCategory GetVariableCategory(MathInfo typeExpr)
        {
            // Only the first two characters are tested, and only for names longer than two. A name
            // ".G1" gives GenericType, while the bare ".V" registered in Predefined has length 2
            // and falls through to TypeVariable.
            var name = NameList.GetName(typeExpr.NameID);
            if (name.Length > 2 && name.Substring(0, 2) == ".U")
            {
                return TypeCategory.UndefinedVariable;
            }
            if (name.Length > 2 && name.Substring(0, 2) == ".M")
            {
                return TypeCategory.TypeMultipleVariable;
            }
            if (name.Length > 2 && name.Substring(0, 2) == ".G")
            {
                return TypeCategory.GenericType;
            }
            if (name.Length > 2 && name.Substring(0, 2) == ".R")
            {
                return TypeCategory.ResultType;
            }
            if (name.Length > 2 && name.Substring(0, 2) == ".A")
            {
                return TypeCategory.Map;
            }
            return TypeCategory.TypeVariable;
        }

        public TypeCategory Category { get; private set; }
        public MathInfo OriginalType { get; private set; }
        /// <summary>
        /// Stays null after construction unless the category or a later call sets it; DefinedTerms
        /// throws if it is still null at its final step.
        /// </summary>
        public MathInfo UniqueType { get; set; }
        public MathInfo DefaultValue { get; private set; }

        internal DefinedType(MathInfo explicitType)
        {
            OriginalType = explicitType;
            UniqueType = explicitType;
            Category = TypeCategory.ExplicitType;
        }

        internal DefinedType(MathInfo original, TypeCategory category, MathInfo uniqueType, ITypeComparer typeComparer)
        {
            OriginalType = original;
            Category = category;
            if (Category == TypeCategory.MapType || Category == TypeCategory.Map)
            {
                // In this constructor the children are built from the unique type, not the
                // original, so they already hold renamed variables.
                ChildDefinedTypes = new DefinedTypeList(uniqueType, typeComparer);
            }
            else if (Category == TypeCategory.TypeFunction)
            {
                ChildDefinedTypes = new DefinedTypeList(uniqueType, typeComparer);
            }
            else
            {
                ChildDefinedTypes = null;
            }
            if (Category == TypeCategory.TypeMultipleVariable || Category == TypeCategory.TypeLocationVariable)
            {
                // Array-like categories use their own expression as the unique type; all other
                // categories leave UniqueType null here.
                UniqueType = OriginalType; // array name
            }
        }

        /// <summary>
        /// Unlike the constructor above, TypeFunction gets no child list here; only Compound,
        /// MapType and Map do.
        /// </summary>
        internal DefinedType(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            OriginalType = typeExpr;
            Category = GetTypeCategory(OriginalType, typeComparer);
            if (Category == TypeCategory.Compound ||
                Category == TypeCategory.MapType ||
                Category == TypeCategory.Map)
            {
                ChildDefinedTypes = new DefinedTypeList(OriginalType, typeComparer);
            }
            else
            {
                ChildDefinedTypes = null;
            }
            if (Category == TypeCategory.TypeMultipleVariable || Category == TypeCategory.TypeLocationVariable)
            {
                UniqueType = OriginalType; // array name
            }
        }

        internal DefinedType(DefinedType definedType)
        {
            OriginalType = definedType.OriginalType;
            Category = definedType.Category;
            UniqueType = definedType.UniqueType;
            // The child list is copied through DefinedTypeList's copy constructor.
            ChildDefinedTypes = definedType.ChildDefinedTypes != null
                ? new DefinedTypeList(definedType.ChildDefinedTypes)
                : null;
        }

        internal void SetTypeVariables(SymSettingList genericTypeList, ITypeComparer typeComparer)
        {
            // Substitution is applied to OriginalType and then repeated on every child, so the
            // node and its children end up with the same renaming.
            UniqueType = genericTypeList.MakeDirectSubstitutions(OriginalType);
            if (ChildDefinedTypes != null)
            {
                foreach (var childType in ChildDefinedTypes.Types)
                {
                    childType.SetTypeVariables(genericTypeList, typeComparer);
                }
            }
        }

        internal void SetCategory(TypeCategory category)
        {
            Category = category;
        }

        /// <summary>
        /// For a map type the match is searched among its distinct children; for any other category
        /// it compares UniqueType, which must already be set.
        /// </summary>
        internal bool Contains(MathInfo uniqueType)
        {
            if (Category == TypeCategory.MapType)
            {
                foreach (var childType in ChildDefinedTypes.DistinctUniqueTypes(new HashSet<MathInfo>()))
                {
                    if (childType.Contains(uniqueType))
                    {
                        return true;
                    }
                }
            }
            else if (UniqueType.IsSameAs(uniqueType))
            {
                return true;
            }

            return false;
        }

        public MathInfo DisplayTypeVariable(ITypeComparer typeComparer)
        {
            switch (Category)
            {
                case TypeCategory.GenericType:
                    return TypeFunctions.GetSubscriptTypeVariable(OriginalType, UniqueType, typeComparer);

                // Each generic child's unique variable is replaced in the map's unique type by its
                // subscripted display form. The seen set stops the same variable from being
                // replaced more than once.
                case TypeCategory.MapType:
                    {
                        var uniqueType = UniqueType;
                        var seen = new HashSet<MathInfo>();
                        foreach (var childType in ChildDefinedTypes.All())
                        {
                            if(!seen.Contains(childType.UniqueType))
                            {
                                if (childType.Category == TypeCategory.GenericType)
                                {
                                    uniqueType = uniqueType.ReplaceMatching(
                                            childType.UniqueType,
                                            childType.DisplayTypeVariable(typeComparer)
                                        );
                                }
                                seen.Add(childType.UniqueType);
                            }
                        }
                        return uniqueType;
                    }

                default:
                    return UniqueType;
            };
        }

        public override string ToString()
        {
            if (UniqueType == null)
            {
                return $"DefinedType - Type: {OriginalType}, Category: {Category}";
            }
            else
            {
                return $"DefinedType - Type: {OriginalType}, Category: {Category}, Variable: {UniqueType}";

            }
        }

        /// <summary>
        /// Resets the whole tree to its original types, undoing any renaming done by
        /// SetTypeVariables.
        /// </summary>
        internal void InitializeUniqueTypes()
        {
            UniqueType = OriginalType;
            if (ChildDefinedTypes != null)
            {
                foreach (var childType in ChildDefinedTypes.Types)
                {
                    childType.InitializeUniqueTypes();
                }
            }
        }

        internal void ApplyDefaultValue(MathInfo variable, MathInfo defaultValue)
        {
            // Once a node matches, the search stops there: its own children are not visited, but
            // matching siblings elsewhere still receive the value.
            if (variable.IsSameAs(OriginalType))
            {
                DefaultValue = defaultValue;
            }
            else if (ChildDefinedTypes != null)
            {
                foreach (var childType in ChildDefinedTypes.Types)
                {
                    childType.ApplyDefaultValue(variable, defaultValue);
                }
            }
        }
    }
}
