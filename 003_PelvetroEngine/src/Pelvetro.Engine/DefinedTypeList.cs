/*
 * Builds an ordered list of DefinedType entries from a type expression. The last entry is the
 * result type and the entries before it are parameter types. The first constructor chooses between
 * a list-object definition (someType[]) and a chain of map expressions, and takes as many
 * parameter types as the argument expression's ParameterCount. The second constructor splits a map
 * chain or a parameterised expression with no argument count. The copy constructor copies entry by
 * entry. DistinctUniqueTypes and All walk the entries and recurse into each entry's
 * ChildDefinedTypes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    internal class DefinedTypeList
    {
        private readonly List<DefinedType> types = new List<DefinedType>();
        private List<DefinedType> conditionTypes = null;
        /// <summary>
        /// Yields nothing while conditionTypes is null, so callers can enumerate without a null
        /// check.
        /// </summary>
        public IEnumerable<DefinedType> ConditionTypes
        {
            get
            {
                if (conditionTypes != null)
                {
                    foreach (DefinedType type in conditionTypes)
                        yield return type;
                }
            }
        }
        public IEnumerable<DefinedType> Types
        {
            get
            {
                return types;
            }
        }
        /// <summary>
        /// Every constructor adds at least one entry, so Last() has an element to return unless the
        /// list it copied from was empty.
        /// </summary>
        public DefinedType ResultType
        {
            get
            {
                return types.Last();
            }
        }
        public int Count
        {
            get
            {
                return types.Count;
            }
        }
        public bool Valid { get; private set; }

        /// <summary>
        /// typeDefInfo is the type definition to split. expr only supplies the argument count,
        /// which bounds how many parameter types are taken before the rest becomes the result.
        /// </summary>
        public DefinedTypeList(MathInfo typeDefInfo, MathInfo expr, ITypeComparer typeComparer)
        {
            Valid = true;
            if (TypeFunctions.IsListObject(typeDefInfo))
               SetupListObject(expr.ParameterCount, typeDefInfo, typeComparer);
            else
                SetupExpression(expr.ParameterCount, typeDefInfo, typeComparer);               
        }

        /// <summary>
        /// Every element produced by GetTypeList becomes an entry, so the last element becomes
        /// ResultType.
        /// </summary>
        public DefinedTypeList(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            Valid = true;
            var typeList = GetTypeList(typeExpr, typeComparer);
            foreach(var type in typeList)
                types.Add(new DefinedType(type, typeComparer));
        }

        /// <summary>
        /// Runs lazily as an iterator. For a map A→(B→C) it yields A, then B, then C. For a non-map
        /// expression with parameters it yields each parameter in order. A bare expression with no
        /// parameters yields only itself, so at least one element always comes out.
        /// </summary>
        private IEnumerable<MathInfo> GetTypeList(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            bool isMapType = typeComparer.IsMapTri(typeExpr) == TriState.Yes;
            if(isMapType)
            {
                while (isMapType)
                {
                    yield return typeExpr.Parameter(1);
                    typeExpr = typeExpr.Parameter(2);
                    isMapType = typeComparer.IsMapTri(typeExpr) == TriState.Yes;
                }
                yield return typeExpr;
            }
            else if(typeExpr.ParameterCount > 0)
            {
                foreach (MathInfo param in typeExpr.Parameters)
                    yield return param;
            }
            else
            {
                yield return typeExpr;
            }
        }

        /// <summary>
        /// The copy gets its own list, so replacing an entry through the indexer leaves the source
        /// list's slots unchanged. Each entry goes through DefinedType's copy constructor.
        /// </summary>
        public DefinedTypeList(DefinedTypeList typeList)
        {
            Valid = typeList.Valid;
            foreach (DefinedType type in typeList.Types)
                types.Add(new DefinedType(type)); 
        }
        /// <summary>
        /// Peels at most paramCount map levels, taking Parameter(1) as a parameter type each time,
        /// and then adds whatever remains as the result. For A→(B→C): paramCount 1 gives [A, B→C]
        /// and paramCount 2 gives [A, B, C]. paramCount 3 also gives [A, B, C] because C is not a
        /// map and the loop stops.
        /// </summary>
        private void SetupExpression(int paramCount, MathInfo toExpr, ITypeComparer typeComparer)
        {
            MathInfo resultExpr = toExpr;
            int i = 0;
            while (IsMapExpression(resultExpr, typeComparer) && i < paramCount)
            {
                i++;
                MathInfo expected = resultExpr.Parameter(1);
                types.Add(new DefinedType(expected, typeComparer));
                resultExpr = resultExpr.Parameter(2);
            }
            types.Add(new DefinedType(resultExpr, typeComparer));
        }

        /// <summary>
        /// Besides real map types, any name registered in the "MapTypeVariables" namespace counts
        /// as a map here. The caller then reads Parameter(1) and Parameter(2) from it.
        /// </summary>
        private bool IsMapExpression(MathInfo resultExpr, ITypeComparer typeComparer)
        {
            if (typeComparer.IsMapTri(resultExpr) == TriState.Yes)
                return true;
            return MathCommon.NameList.GetNamespaceName(resultExpr.NameID) == "MapTypeVariables";
        }
        /// <summary>
        /// toExpr.Parameter(1) must be a TypeList with exactly one parameter, otherwise a
        /// SymException is thrown before any entry is added.
        /// </summary>
        private void SetupListObject(int paramCount, MathInfo toExpr, ITypeComparer typeComparer)
        {
            MathInfo listType = toExpr.Parameter(1); //check to make sure there is a type in the indexed list - type[]
            if (listType.NameID != NamesTypes.TypeList || listType.ParameterCount != 1)
                throw new SymException("Invalid type definition - expected list of types (someType[])");
            listType = listType.Parameter(1);
            // An indexed element type with two parameters gets one fresh variable per argument.
            // Any other element type is repeated once per argument.
            if (listType.NameID == NamesTypes.IndexedType && listType.ParameterCount == 2)
            {
                string listName = MathCommon.NameList.GetName(listType.Parameter(1).NameID);
                List<MathInfo> variables = new List<MathInfo>();
                for (int i = 0; i < paramCount; i++)
                {
                    // Suffixes start at 1, so with list name T and paramCount 2 the variables are
                    // T1 and T2, registered in the "Variables" namespace with type Type.
                    string name = (i + 1).ToString();
                    var newListName = MathCommon.NameList.RegisterName(listName + name, "Variables");
                    var variable = new MathInfo(newListName, null, null, Predefined.TypeType, typeComparer);
                    variables.Add(variable);
                    types.Add(new DefinedType(variable, typeComparer));
                }
                MathInfo resultExpr = toExpr.Parameter(2);
                // The result's parameter is replaced by the generated variables only when the
                // result has exactly one parameter and it is the same as the indexed element type.
                if (resultExpr.ParameterCount == 1 && resultExpr.Parameter(1).IsSameAs(listType))
                    resultExpr = resultExpr.ReplaceParameterAndType(variables, resultExpr.ExpressionType); //remove list<>
                types.Add(new DefinedType(resultExpr, typeComparer));
            }
            else
            {
                for (int i = 0; i < paramCount; i++)
                    types.Add(new DefinedType(listType, typeComparer));
                MathInfo resultExpr = toExpr.Parameter(2);
                types.Add(new DefinedType(resultExpr, typeComparer));
            }            
        }

        public DefinedType this[int index]
        {
            get
            {
                return types[index];
            }
            set
            {
                types[index] = value;
            }
        }

        /// <summary>
        /// Only the four variable-like categories are returned, each deduplicated by UniqueType.
        /// MapType entries contribute their children's results and every other category is skipped.
        /// returnedTypes is filled as it goes and passed down the recursion, so a UniqueType
        /// already seen anywhere, including in earlier calls with the same set, is not returned
        /// again.
        /// </summary>
        internal IEnumerable<DefinedType> DistinctUniqueTypes(HashSet<MathInfo> returnedTypes)
        {
            foreach (var type in types)
            {
                switch (type.Category)
                {
                    case TypeCategory.TypeFunction:
                    case TypeCategory.GenericType:
                    case TypeCategory.TypeVariable:
                    case TypeCategory.UndefinedVariable:
                        if (!returnedTypes.Contains(type.UniqueType))
                        {
                            returnedTypes.Add(type.UniqueType);
                            yield return type;
                        }
                        break;
                    case TypeCategory.MapType:
                        foreach (var returnType in type.ChildDefinedTypes.DistinctUniqueTypes(returnedTypes))
                            yield return returnType;
                        break;
                }
            }
        }
        /// <summary>
        /// Pre-order depth-first walk: each entry comes before all of its nested ChildDefinedTypes,
        /// recursively.
        /// </summary>
        internal IEnumerable<DefinedType> All()
        {
            foreach (var nxtDefinedType in types)
            {
                yield return nxtDefinedType;
                if (nxtDefinedType.ChildDefinedTypes != null)
                {
                    foreach (var childDefinedType in nxtDefinedType.ChildDefinedTypes.All())
                        yield return childDefinedType;
                }
            }
              
        }
        public override string ToString()
        {
            return $"DefinedTypeList - Count = {types.Count}";
        }
    }
}
