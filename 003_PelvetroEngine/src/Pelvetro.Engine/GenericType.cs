
/*
 * Pairs a type expression (OriginalType) with the DefinedType describing it and a UniqueType
 * placeholder that stands in for it. Each constructor picks UniqueType from the category. Generic
 * types get a fresh generic type variable from TypeVariableProvider, TypeMultipleVariable keeps
 * its original expression, and Map categories get a variable from TypeFunctions.BuildMapVariable.
 * Other categories either get a fresh variable or keep themselves, depending on the constructor.
 * Most constructors write UniqueType back into Defined so both agree; the constructor taking
 * isVariable leaves Defined.UniqueType as it was.
 */
namespace Pelvetro.Engine
{
    internal class GenericType
    {
        public MathInfo OriginalType { get; private set; }
        public MathInfo UniqueType { get; set; }
        public MathInfo DefaultValue { get; set; }
        public TypeCategory Category { get; private set; }
        public DefinedType Defined { get; private set; }
        internal int NameID
        {
            get
            {
                return OriginalType.NameID;
            }
        }
        /// <summary>
        /// A new DefinedType is built from the variable. Any category other than generic or
        /// multiple-variable draws a fresh type variable.
        /// </summary>
        internal GenericType(MathInfo variable, TypeVariableProvider variableProvider, ITypeComparer typeComparer)
        {
            Defined = new DefinedType(variable, typeComparer);
            Category = Defined.Category;
            OriginalType = variable;

            if (Category == TypeCategory.GenericType)
                UniqueType = variableProvider.NextGenericTypeVariable();
            else if (Category == TypeCategory.TypeMultipleVariable)
                UniqueType = OriginalType;
            else
                UniqueType = variableProvider.NextTypeVariable();
            Defined.UniqueType = UniqueType;
        }




        /// <summary>
        /// The given DefinedType is used directly rather than rebuilt, along with its default
        /// value. isVariable selects a fresh undefined variable instead of a fresh type variable.
        /// </summary>
        internal GenericType(DefinedType definedType, TypeVariableProvider variableProvider, bool isVariable)
        {
            Defined = definedType;
            Category = definedType.Category;
            OriginalType = definedType.OriginalType;
            DefaultValue = definedType.DefaultValue;

            if (Category == TypeCategory.GenericType)
                UniqueType = variableProvider.NextGenericTypeVariable();
            else if (Category == TypeCategory.TypeMultipleVariable)
                UniqueType = OriginalType;
            else if (isVariable)
                UniqueType = variableProvider.NextUndefinedVariable();
            else
                UniqueType = variableProvider.NextTypeVariable();
        }
        /// <summary>
        /// Variables that are already undefined variables or type variables stand for themselves.
        /// Every other category, generic types included, draws a fresh type variable.
        /// </summary>
        internal GenericType(DefinedType definedType, TypeVariableProvider variableProvider)
        {
            Defined = definedType;
            Category = definedType.Category;
            OriginalType = definedType.OriginalType;
            DefaultValue = definedType.DefaultValue;

            if (Category == TypeCategory.UndefinedVariable || Category == TypeCategory.TypeVariable)
                UniqueType = definedType.OriginalType;
            else
                UniqueType = variableProvider.NextTypeVariable();
            Defined.UniqueType = UniqueType;
        }

        /// <summary>
        /// The category is handed to DefinedType's constructor and read back from Defined. For Map,
        /// the uniqueType argument is ignored and a map variable is built from the original's name
        /// and parameter count.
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
        /// The category is applied with SetCategory after Defined is built from typeExpr. A Map
        /// category ignores uniqueType and uses a map variable built from the name and parameter
        /// count.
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
        /// <summary>
        /// Shows the original name and, when set, the unique placeholder.
        /// </summary>
        public override string ToString()
        {
            string unique = string.Empty;
            if(UniqueType != null)
                unique = UniqueType.ToString();
            return $"GenericType - {MathCommon.NameList.GetName(NameID)} {unique}";
        }
    }
}
