/*
 * Classifies a type expression into a TypeCategory and wraps it as a node. The node keeps the
 * original expression, a working unique type and, for map, compound and type-function categories,
 * a list of child nodes built from its parts. GetTypeCategory picks the category, and
 * GetVariableCategory refines names from the variable namespaces by their two-character prefix.
 * Once built, a node and its children are walked recursively: InitializeUniqueTypes resets unique
 * types to the originals, SetTypeVariables rewrites them through a substitution list, and
 * ApplyDefaultValue attaches a default to the node whose original matches. DisplayTypeVariable and
 * Contains then read the unique types these passes set.
 */
using Pelvetro;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    internal class DefinedType
    {
        public static TypeCategory GetTypeCategory(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            // A null expression counts as an explicit type, so callers get a category without
            // checking for null first.
            if (typeExpr == null) return TypeCategory.ExplicitType;

            int nameId = typeExpr.NameID;
            
            // The name tests run before the variable tests, so the head alone classifies a
            // two-parameter TypeLocation or To expression or a one-parameter ResultType
            // expression, whatever its parameters contain.
            if (nameId == NamesCore.TypeLocation && typeExpr.ParameterCount == 2) return TypeCategory.TypeLocationVariable;
            if (nameId == NamesCore.ResultType && typeExpr.ParameterCount == 1) return TypeCategory.ResultType;
            if (nameId == NamesTypes.To && typeExpr.ParameterCount == 2) return TypeCategory.MapType;

            // Any expression that contains variables and for which IsMapTri returns the default
            // value is treated as a map type before any definitions are looked up.
            if (typeExpr.ContainsVariables && typeComparer.IsMapTri(typeExpr) == default) return TypeCategory.MapType;

            IObjectTypeList typeObjectList = typeComparer.GetObjectDefinitionList(nameId);
            if (typeObjectList != null)
            {
                // A definition registered for the type type is preferred; otherwise the definition
                // matching this expression is used, and either lookup may give null.
                IObjectDefinition typeObject = typeObjectList.GetObjectDefinition(Predefined.TypeType) ?? typeObjectList.GetObjectDefinition(typeExpr);
                // Only parameterised expressions with variables are split into compound or type
                // function; a known name without them falls through to ExplicitType at the end.
                if (typeExpr.ParameterCount > 0 && typeExpr.ContainsVariables)
                {
                    if (typeObject == null || !typeObject.IsType) return TypeCategory.Compound;
                    else return TypeCategory.TypeFunction;
                }
            }
            else // We can't tell what it is
            {
                // With no object definitions, only names in the two variable namespaces are
                // classified further; every other unknown name is an explicit type.
                var nSpace = MathCommon.NameList.GetNamespaceName(nameId);
                if (nSpace == "Variables" || nSpace == "TypeVariables")
                {
                    return GetVariableCategory(typeExpr);
                }
                return TypeCategory.ExplicitType;
            }
            return TypeCategory.ExplicitType;
        }

        public static TypeCategory GetVariableCategory(MathInfo typeExpr)
        {
            var name = MathCommon.NameList.GetName(typeExpr.NameID);
            // Names of two characters or fewer cannot carry a prefix plus a body, so they stay
            // plain type variables; for example ".G" gives TypeVariable while ".Gx" gives
            // GenericType.
            if (name.Length > 2)
            {
                const int Offset = 2;
                switch (name.Substring(0, Offset))
                {
                    case ".U": return TypeCategory.UndefinedVariable;
                    case ".M": return TypeCategory.TypeMultipleVariable;
                    case ".G": return TypeCategory.GenericType;
                    case ".R": return TypeCategory.ResultType;
                    case ".A": return TypeCategory.Map;
                }
            }
            // A prefix that is not in the switch also ends here.
            return TypeCategory.TypeVariable;
        }

        public TypeCategory Category { get; private set; }
		public MathInfo OriginalType { get; private set; }
        /// <summary>
        /// This is the working form of OriginalType after substitution; after construction it stays
        /// null for most categories until InitializeUniqueTypes, SetTypeVariables or a caller sets
        /// it.
        /// </summary>
        public MathInfo UniqueType { get; set; }
        public MathInfo DefaultValue { get; private set; }

        /// <summary>
        /// Null for categories without parts; Contains and DisplayTypeVariable dereference it for
        /// MapType, which the category-based constructors always give a list.
        /// </summary>
        internal DefinedTypeList ChildDefinedTypes;

        internal DefinedType(MathInfo explicitType) // Explicit type
        {
            OriginalType = explicitType;
            UniqueType = explicitType;
            Category = TypeCategory.ExplicitType;
        }

        /// <summary>
        /// Unlike the classifying constructor, this one builds children from uniqueType rather than
        /// the original. TypeFunction gets children while Compound does not. UniqueType stays null
        /// except for the two variable categories, which keep their original expression.
        /// </summary>
        internal DefinedType(MathInfo original, TypeCategory category, MathInfo uniqueType, ITypeComparer typeComparer)
        {
            OriginalType = original;
            Category = category;
            if (Category == TypeCategory.MapType || Category == TypeCategory.Map)
            {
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
                UniqueType = OriginalType;
        }

		internal DefinedType(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            OriginalType = typeExpr;

            // Children are built from the original expression for the MapType, Map and Compound
            // categories; a TypeFunction result gets no children here.
            Category = GetTypeCategory(OriginalType, typeComparer);
            switch (Category)
            {
            case TypeCategory.MapType:
            case TypeCategory.Map:
            case TypeCategory.Compound:
					ChildDefinedTypes = new DefinedTypeList(OriginalType, typeComparer);
                    break;
            default:
                    ChildDefinedTypes = null;
                    break;
            }
            if (Category == TypeCategory.TypeMultipleVariable || Category == TypeCategory.TypeLocationVariable)
                UniqueType = OriginalType;
        }

        /// <summary>
        /// The expressions are shared by reference with the source, while the child list is rebuilt
        /// through DefinedTypeList's copy constructor.
        /// </summary>
        internal DefinedType(DefinedType definedType)
        {
            OriginalType = definedType.OriginalType;
            Category = definedType.Category;
            UniqueType = definedType.UniqueType;
            ChildDefinedTypes = definedType.ChildDefinedTypes != null ?  new DefinedTypeList(definedType.ChildDefinedTypes) : null;
        }

        internal void SetTypeVariables(SymSettingList genericTypeList, ITypeComparer typeComparer)
        {
            // Substitution always starts from OriginalType, so a second call with another list
            // replaces the earlier result rather than stacking on it.
            UniqueType = genericTypeList.MakeDirectSubstitutions(OriginalType);
            if (ChildDefinedTypes != null)
            {
                foreach (var type in ChildDefinedTypes.Types)
                {
                    type.SetTypeVariables(genericTypeList, typeComparer);
                }
            }
        }

        internal void SetCategory(TypeCategory category)
        {
            Category = category;
        }

        internal bool Contains(MathInfo uniqueType)
        {
            // A map type matches if the target occurs inside any distinct unique type of its
            // children; each call passes a new empty set to DistinctUniqueTypes.
            if (Category == TypeCategory.MapType)
            {
                foreach (var item in ChildDefinedTypes.DistinctUniqueTypes(new HashSet<MathInfo>()))
                {
                    if (item.Contains(uniqueType)) return true;
                }
            }
            else // single term
            {
                // Every other category compares only its own unique type, which must be non-null
                // by this point.
                if (UniqueType.IsSameAs(uniqueType)) return true;
            }
            return false;
        }

        public MathInfo DisplayTypeVariable(ITypeComparer typeComparer)
        {
            switch (Category)
            {
            case TypeCategory.GenericType:
                return TypeFunctions.GetSubscriptTypeVariable(OriginalType, UniqueType, typeComparer);
            case TypeCategory.MapType:
                var mapTypeVariable = UniqueType;
                // Tracks the child unique types already handled, so a generic variable that occurs
                // several times in the map is replaced only once.
                var alreadyUsedList = new HashSet<MathInfo>();
                foreach (var definedType in ChildDefinedTypes.All())
                {
                    if (!alreadyUsedList.Contains(definedType.UniqueType))
                    {
                        if (definedType.Category == TypeCategory.GenericType)
                        {
                            mapTypeVariable = mapTypeVariable.ReplaceMatching(definedType.UniqueType, definedType.DisplayTypeVariable(typeComparer));

                        }
                        alreadyUsedList.Add(definedType.UniqueType);
                    }
                }

                return mapTypeVariable;
            default:
                // Explicit, variable and all other categories display their unique type unchanged.
                return UniqueType;
            }
        }

		public override string ToString()
        {
            // The variable part is left out while no unique type has been assigned.
            return UniqueType == null ?
                string.Format("DefinedType - Type: {0}, Category: {1}", OriginalType, Category) :
                string.Format("DefinedType - Type: {0}, Category: {1}, Variable: {2}", 
                    OriginalType, Category, UniqueType);
        }

        internal void InitializeUniqueTypes()
        {
            UniqueType = OriginalType;
            if (ChildDefinedTypes != null)
            {
                foreach (var type in ChildDefinedTypes.Types)
                {
                    type.InitializeUniqueTypes();
                }
            }
        }

        internal void ApplyDefaultValue(MathInfo variable, MathInfo defaultValue)
        {
            // A match on this node stops the descent, so the children of a matching node keep
            // their existing defaults.
            if (variable.IsSameAs(OriginalType))
            {
                DefaultValue = defaultValue;
            }
            else if (ChildDefinedTypes != null)
            {
                foreach (var type in ChildDefinedTypes.Types)
                {
                    type.ApplyDefaultValue(variable, defaultValue);
                }
            }     
        }
    }
}
