/*
 * Gives each type variable a unique type variable and keeps the two linked. Each constructor
 * builds or takes a DefinedType and copies its Category. It then picks UniqueType in one of three
 * ways: from the TypeVariableProvider according to the category, by reusing the original
 * expression, or from the caller's argument. Most constructors also write UniqueType back into the
 * DefinedType, so the GenericType and its DefinedType report the same unique variable.
 */
using Pelvetro;

namespace Zenlavik.Engine
{
    internal class GenericType
    {
        /// <summary>
        /// NameID comes from OriginalType, not UniqueType, so names shown and looked up refer to
        /// the source variable.
        /// </summary>
        internal int NameID { get { return OriginalType.NameID; } }
        public MathInfo OriginalType { get; private set; }
        public MathInfo UniqueType { get; set; }
        public MathInfo DefaultValue { get; set; }
        public TypeCategory Category { get; private set; }
        public DefinedType Defined { get; private set; }
        /// <summary>
        /// Builds a new DefinedType from the variable, which decides the category. The category
        /// then decides which kind of fresh variable the provider hands out.
        /// </summary>
        internal GenericType(MathInfo variable, TypeVariableProvider variableProvider, ITypeComparer typeComparer)
        {
            Defined = new DefinedType(variable, typeComparer);
            Category = Defined.Category;
            OriginalType = variable;
            // GenericType categories get a generic type variable. TypeMultipleVariable keeps the
            // original expression unchanged. Every other category gets an ordinary type variable.
            switch (Category)
            {
                case TypeCategory.GenericType:
                    UniqueType = variableProvider.NextGenericTypeVariable();
                    break;
                case TypeCategory.TypeMultipleVariable:
                    UniqueType = OriginalType;
                    break;
                default:
                    UniqueType = variableProvider.NextTypeVariable();
                    break;
            }
            // Copies the chosen variable into the DefinedType so it sees the same unique variable
            // as this object.
            Defined.UniqueType = UniqueType;
        }
        /// <summary>
        /// Adopts an existing DefinedType and its DefaultValue. For categories other than
        /// GenericType and TypeMultipleVariable, isVariable picks an undefined variable instead of
        /// an ordinary type variable.
        /// </summary>
        internal GenericType(DefinedType definedType, TypeVariableProvider variableProvider, bool isVariable)
        {
            Defined = definedType;
            Category = definedType.Category;
            OriginalType = definedType.OriginalType;
            DefaultValue = definedType.DefaultValue;
            switch (Category)
            {
                case TypeCategory.GenericType:
                    UniqueType = variableProvider.NextGenericTypeVariable();
                    break;
                case TypeCategory.TypeMultipleVariable:
                    UniqueType = OriginalType;
                    break;
                default:
                    if (isVariable)
                    {
                        UniqueType = variableProvider.NextUndefinedVariable();
                    }
                    else
                    {
                        UniqueType = variableProvider.NextTypeVariable();
                    }
                    break;
            }
        }
        /// <summary>
        /// Keeps the DefinedType's own original expression as the unique type when its category is
        /// UndefinedVariable or TypeVariable. Every other category gets a fresh type variable.
        /// </summary>
        internal GenericType(DefinedType definedType, TypeVariableProvider variableProvider)
        {
            Defined = definedType;
            Category = definedType.Category;
            OriginalType = definedType.OriginalType;
            DefaultValue = definedType.DefaultValue;
            if ((Category == TypeCategory.UndefinedVariable) || (Category == TypeCategory.TypeVariable))
            {
                UniqueType = definedType.OriginalType;
            }
            else
            {
                UniqueType = variableProvider.NextTypeVariable();
            }
            Defined.UniqueType = UniqueType;
        }
        /// <summary>
        /// For Map the uniqueType argument is ignored: a map variable is built from the original's
        /// name and parameter count instead. Other categories take the caller's uniqueType as
        /// given.
        /// </summary>
        internal GenericType(TypeCategory category, MathInfo original, MathInfo uniqueType, ITypeComparer typeComparer)
        {
            OriginalType = original;
            Defined = new DefinedType(original, category, uniqueType, typeComparer);
            Category = Defined.Category;
            if (Category == TypeCategory.Map)
            {
                UniqueType = TypeFunctions.BuildMapVariable(original.NameID, original.ParameterCount, typeComparer);
                Defined.UniqueType = UniqueType;
            }
            else
            {
                UniqueType = uniqueType;
                Defined.UniqueType = uniqueType;
            }
        }
        /// <summary>
        /// SetCategory overrides whatever category the DefinedType worked out from typeExpr, so the
        /// caller's category decides the Map branch below.
        /// </summary>
        internal GenericType(MathInfo typeExpr, TypeCategory category, MathInfo uniqueType, ITypeComparer typeComparer, MathInfo defaultValue = null)
        {
            Defined = new DefinedType(typeExpr, typeComparer);
            Defined.SetCategory(category);
            Category = Defined.Category;
            DefaultValue = defaultValue;
            OriginalType = typeExpr;
            if (Category == TypeCategory.Map)
            {
                UniqueType = TypeFunctions.BuildMapVariable(Defined.OriginalType.NameID, Defined.OriginalType.ParameterCount, typeComparer);
                Defined.UniqueType = UniqueType;
            }
            else
            {
                UniqueType = uniqueType;
                Defined.UniqueType = uniqueType;
            }
        }
        public override string ToString()
        {
            // A null UniqueType prints as an empty string instead of throwing.
            string uniqueStr = string.Empty;
            if (UniqueType != null)
            {
                uniqueStr = UniqueType.ToString();
            }
            return string.Format("GenericType - {0} {1}", MathCommon.NameList.GetName(NameID), uniqueStr);
        }
    }
}
