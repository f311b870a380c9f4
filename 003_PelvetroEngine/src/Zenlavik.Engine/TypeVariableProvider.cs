/*
 * Hands out fresh type-variable names by joining a per-kind prefix with a per-kind counter and
 * registering the result in NameList, mostly under the "TypeVariables" namespace. Type, generic,
 * undefined, multiple and result variables are also recorded in allVariables. Static predicates
 * recognise a variable's kind from the first two characters of its name plus its namespace. A
 * child provider built from a parent copies every counter and both lists, so it continues the
 * numbering without reusing names, and its later additions do not reach the parent. Update raises
 * the counters past variables that already exist, so names generated afterwards do not collide
 * with them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    public class TypeVariableProvider
    {
        #region Constants

        /// <summary>
        /// The IsDot predicates compare only the first two characters, and GetIndex parses from the
        /// third character on, so both rely on the two-character prefixes.
        /// </summary>
        private const string typeVarPrefix = ".V";
        private const string genericTypeVarPrefix = ".G";
        private const string undefinedTypeVarPrefix = ".U";
        private const string multipleTypeVarPrefix = ".M";
        protected const string mapTypeVarPrefix = ".A";
        private const string resultTypeVarPrefix = ".R";
        private const string originalTypeVarPrefix = ".T";
        private const string typeNTypeVarPrefix = ".Type";
        private const string orderTypeVarPrefix = "O";

        #endregion

        #region Fields

        private int typeVariableIndex;
        private int genericTypeVariableIndex;
        private int undefinedTypeVariableIndex;
        private int multipleTypeVariableIndex;
        protected int mapTypeVariableIndex;
        private int resultTypeVariableIndex;
        private int originalVariableIndex;
        private int orderTypeIndex;

        #endregion

        /// <summary>
        /// A type variable counts as explicit only when it is a .G variable. Heads To, ResultType
        /// and Subtype, and any expression containing a type variable, are not explicit; everything
        /// else is.
        /// </summary>
        internal static bool IsExplicitType(MathInfo expr)
        {
            if (expr.IsTypeVariable)
                return IsDotGVariable(expr);
            if (expr.NameID == NamesTypes.To)
                return false;
            if (expr.NameID == NamesCore.ResultType)
                return false;
            if (expr.NameID == NamesCore.Subtype)
                return false;
            if (TypeFunctions.GetTypeVariables(expr).Count() > 0)
                return false;
            return true;
        }

        internal static bool IsDotVVariable(MathInfo typeExpr)
        {
            string name = MathCommon.NameList.GetName(typeExpr.NameID);
            // The length guard keeps Substring from throwing on one-character names. The namespace
            // check means a same-prefixed name registered elsewhere is not treated as a variable.
            return name.Length >= 2 && name.Substring(0, 2) == typeVarPrefix && typeExpr.Namespace == "TypeVariables";
        }

        public static bool IsDotGVariable(MathInfo typeExpr)
        {
            string name = MathCommon.NameList.GetName(typeExpr.NameID);
            return name.Length >= 2 && name.Substring(0, 2) == genericTypeVarPrefix && typeExpr.Namespace == "TypeVariables";
        }

        public static bool IsDotRVariable(MathInfo typeExpr)
        {
            string name = MathCommon.NameList.GetName(typeExpr.NameID);
            return name.Length >= 2 && name.Substring(0, 2) == resultTypeVarPrefix && typeExpr.Namespace == "TypeVariables";
        }

        public static bool IsDotUVariable(MathInfo typeExpr)
        {
            string name = MathCommon.NameList.GetName(typeExpr.NameID);
            return name.Length >= 2 && name.Substring(0, 2) == undefinedTypeVarPrefix && typeExpr.Namespace == "TypeVariables";
        }

        public static bool IsDotUVariableOld(MathInfo typeExpr)
        {
            string name = MathCommon.NameList.GetName(typeExpr.NameID);
            // Unlike the other predicates, this matches the ".T" prefix in the "Types" namespace
            // rather than "TypeVariables".
            return name.Length >= 2 && name.Substring(0, 2) == originalTypeVarPrefix && typeExpr.Namespace == "Types";
        }

    #region Properties

        /// <summary>
        /// Only UpdateFromProvider changes this, by copying it from a parent.
        /// </summary>
        private string variableNamespace = "TypeVariables";
        /// <summary>
        /// Starts at 1 while the other counters start at 0, so the first numbered name is ".Type1"
        /// but the first type variable is ".V0".
        /// </summary>
        private int numberedTypeIndex = 1;

        /// <summary>
        /// Set of unique variables created for map types.
        /// </summary>
        protected List<MathInfo> mapTypeVariables = new List<MathInfo>();

        /// <summary>
        /// All type variables.
        /// </summary>
        private List<MathInfo> allVariables = new List<MathInfo>();

        /// <summary>
        /// Exposes the live list, so variables added after a caller obtained this sequence show up
        /// when it is enumerated again.
        /// </summary>
        public IEnumerable<MathInfo> MapTypeVariables { get { return mapTypeVariables; } }

        public IEnumerable<MathInfo> AllVariables { get { return allVariables; } }

        #endregion

    #region Constructors

        public TypeVariableProvider()
        {
        }

        public TypeVariableProvider(TypeVariableProvider parentProvider)
        {
            UpdateFromProvider(parentProvider);
        }

        internal void UpdateFromProvider(TypeVariableProvider parentProvider)
        {
            this.variableNamespace = parentProvider.variableNamespace;
            this.typeVariableIndex = parentProvider.typeVariableIndex;
            this.genericTypeVariableIndex = parentProvider.genericTypeVariableIndex;
            this.undefinedTypeVariableIndex = parentProvider.undefinedTypeVariableIndex;
            this.multipleTypeVariableIndex = parentProvider.multipleTypeVariableIndex;
            this.mapTypeVariableIndex = parentProvider.mapTypeVariableIndex;
            this.originalVariableIndex = parentProvider.originalVariableIndex;
            this.resultTypeVariableIndex = parentProvider.resultTypeVariableIndex;
            this.numberedTypeIndex = parentProvider.numberedTypeIndex;
            this.orderTypeIndex = parentProvider.orderTypeIndex;
            // New lists are created so that variables added to this provider do not appear in the
            // parent's lists.
            this.mapTypeVariables = new List<MathInfo>(parentProvider.mapTypeVariables);
            this.allVariables = new List<MathInfo>(parentProvider.allVariables);
        }

        #endregion

    #region NextMethods

        /// <summary>
        /// Each call yields the next name in sequence, e.g. ".U0" then ".U1", and records it in
        /// allVariables.
        /// </summary>
        internal MathInfo NextUndefinedVariable()
        {
            string name = undefinedTypeVarPrefix + undefinedTypeVariableIndex;
            undefinedTypeVariableIndex++;
            MathInfo info = new MathInfo(MathCommon.NameList.RegisterName(name, variableNamespace), NamesTypes.Type);
            allVariables.Add(info);
            return info;
        }

        public MathInfo NextTypeVariable()
        {
            MathInfo v = new MathInfo(NextTypeVariableNameID(), NamesTypes.Type);
            allVariables.Add(v);
            return v;
        }

        private int NextTypeVariableNameID()
        {
            string name = typeVarPrefix + typeVariableIndex;
            typeVariableIndex++;
            return MathCommon.NameList.RegisterName(name, variableNamespace);
        }

        /// <summary>
        /// Returns the fixed To name and advances no counter, so every call gives the same ID.
        /// </summary>
        internal int NextMapTypeVariableNameID()
        {
            return NamesTypes.To;
        }

        internal MathInfo NextGenericTypeVariable()
        {
            string name = genericTypeVarPrefix + genericTypeVariableIndex;
            genericTypeVariableIndex++;
            MathInfo info = new MathInfo(MathCommon.NameList.RegisterName(name, variableNamespace), NamesTypes.Type);
            allVariables.Add(info);
            return info;
        }

        internal MathInfo NextMultipleTypeVariable()
        {
            string name = multipleTypeVarPrefix + multipleTypeVariableIndex;
            multipleTypeVariableIndex++;
            MathInfo info = new MathInfo(MathCommon.NameList.RegisterName(name, variableNamespace), NamesTypes.Type);
            allVariables.Add(info);
            return info;
        }

        internal MathInfo NextResultTypeVariable()
        {
            string name = resultTypeVarPrefix + resultTypeVariableIndex;
            resultTypeVariableIndex++;
            MathInfo info = new MathInfo(MathCommon.NameList.RegisterName(name, variableNamespace), NamesTypes.Type);
            allVariables.Add(info);
            return info;
        }

        /// <summary>
        /// Registered in the "Types" namespace and not added to allVariables.
        /// </summary>
        internal MathInfo NextNumberedTypeName()
        {
            string name = typeNTypeVarPrefix + numberedTypeIndex;
            numberedTypeIndex++;
            return new MathInfo(MathCommon.NameList.RegisterName(name, "Types"), NamesTypes.Type);
        }

        /// <summary>
        /// The result is not recorded in allVariables.
        /// </summary>
        internal MathInfo NextOrderVariable()
        {
            string name = orderTypeVarPrefix + orderTypeIndex;
            orderTypeIndex++;
            return new MathInfo(MathCommon.NameList.RegisterName(name, variableNamespace), NamesTypes.Type);
        }

        #endregion

    #region Methods

        /// <summary>
        /// For each variable with a parseable index, raises the counter of its kind to index + 1
        /// when it is not already higher, then records the variable. Example: typeVariableIndex 3
        /// and ".V7" gives 8, and a later ".V2" leaves it at 8. The kind comes from the
        /// "MapTypeVariables" namespace or DefinedType.GetVariableCategory. Categories outside the
        /// switch are ignored, and repeated input is recorded as many times as it appears.
        /// </summary>
        internal void Update(IEnumerable<MathInfo> uniqueVarList)
        {
            foreach (MathInfo typeVar in uniqueVarList)
            {
                TypeCategory cat = typeVar.Namespace == "MapTypeVariables" ? 
                    TypeCategory.MapType : DefinedType.GetVariableCategory(typeVar);
                int index = GetIndex(typeVar);
                if (index >= 0)
                {
                    switch (cat)
                    {
                        case TypeCategory.GenericType:
                            if (index >= genericTypeVariableIndex)
                                genericTypeVariableIndex = index + 1;
                            allVariables.Add(typeVar);
                            break;
                        case TypeCategory.MapType:
                            if (index >= mapTypeVariableIndex)
                                mapTypeVariableIndex = index + 1;
                            // Map variables go to mapTypeVariables only, not to allVariables.
                            mapTypeVariables.Add(typeVar);
                            break;
                        case TypeCategory.TypeMultipleVariable:
                            if (index >= multipleTypeVariableIndex)
                                multipleTypeVariableIndex = index + 1;
                            allVariables.Add(typeVar);
                            break;
                        case TypeCategory.ResultType:
                            if (index >= resultTypeVariableIndex)
                                resultTypeVariableIndex = index + 1;
                            allVariables.Add(typeVar);
                            break;
                        case TypeCategory.TypeVariable:
                            if (index >= typeVariableIndex)
                                typeVariableIndex = index + 1;
                            allVariables.Add(typeVar);
                            break;
                        case TypeCategory.UndefinedVariable:
                            if (index >= undefinedTypeVariableIndex)
                                undefinedTypeVariableIndex = index + 1;
                            allVariables.Add(typeVar);
                            break;
                    }
                }
            }
        }

    #endregion

        /// <summary>
        /// Drops the two-character prefix and parses the rest: ".V12" gives 12, while ".V" or ".Vx"
        /// gives -1, which Update treats as not numbered.
        /// </summary>
        private int GetIndex(MathInfo typeVar)
        {
            string name = MathCommon.NameList.GetName(typeVar.NameID);
            int index;
            if (name.Length > 2 && int.TryParse(name.Substring(2, name.Length - 2), out index))
                return index;
            return -1;
        }
    }
}
