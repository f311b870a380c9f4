using System.Xml.Linq;

namespace Pelvetro.Engine
{

    #region TypeCondition
    /// <summary>
    /// Holds one constraint of the form LhsExpr In {instances}: the expression on the left may take
    /// any of the listed type instances.
    /// </summary>
    internal class TypeCondition
    {
        internal MathInfo LhsExpr;
        internal MathInfo Key
        {
            get
            {
                // A condition on ResultType(T) with one parameter is keyed by T itself. For
                // example, ResultType(T) In {Int} and T In {Int} share the key T in a
                // TypeConditionList.
                if (LhsExpr.NameID == NamesCore.ResultType && LhsExpr.ParameterCount == 1)
                    return LhsExpr.Parameter(1);
                else
                    return LhsExpr;
            }
        }

        internal IEnumerable<MathInfo> TypeInstanceList { get { return typeInstanceList; } }

        readonly List<MathInfo> typeInstanceList = new();

        public TypeCondition(MathInfo lhsExpr, IEnumerable<MathInfo> instances)
        {
            LhsExpr = lhsExpr;
            // Instances are kept in the order TypeFunctions.OrderedTypes gives.
            typeInstanceList.AddRange(TypeFunctions.OrderedTypes(instances));
        }

        public TypeCondition(TypeCondition condition)
        {
            LhsExpr = condition.LhsExpr;

            // The source list is already ordered, so it is copied as is.
            foreach (MathInfo nxtInstance in condition.typeInstanceList)
                typeInstanceList.Add(nxtInstance);
        }

        public void Clear()
        {
            typeInstanceList.Clear();
        }

        internal void Update(IEnumerable<MathInfo> instances)
        {
            typeInstanceList.Clear();
            typeInstanceList.AddRange(TypeFunctions.OrderedTypes(instances));
        }

        internal void MakeSubstitutions(MathInfo uniqueType, MathInfo typeExpr)
        {
            // Map type variables are handled by renaming their name id. All other types have
            // matching subexpressions replaced by typeExpr.
            bool isMaptype = TypeFunctions.IsMapTypeVariable(uniqueType);
            HashSet<MathInfo> newInstances = new();

            foreach (var nxtInstance in typeInstanceList)
            {
                if (isMaptype)
                {
                    MathInfo ntyInst = nxtInstance.Rename(uniqueType.NameID, typeExpr.NameID);
                    // When Rename gives null or the same object, the original instance is kept.
                    if (ntyInst != null && !ReferenceEquals(ntyInst, nxtInstance))
                        newInstances.Add(ntyInst);
                    else
                        newInstances.Add(nxtInstance);
                }
                else
                {
                    newInstances.Add(nxtInstance.ReplaceMatching(uniqueType, typeExpr));
                }
            }

            // The HashSet merges instances that become equal after substitution, and the list is
            // not re-sorted through OrderedTypes.
            typeInstanceList.Clear();
            typeInstanceList.AddRange(newInstances);
        }

        public override string ToString()
        {
            return string.Format("TypeCondition - {0}, {1} ({2} instances)", Key, LhsExpr, typeInstanceList.Count);
        }

        /// <summary>
        /// This leaves the instance list empty.
        /// </summary>
        public TypeCondition(MathInfo symExpr)
        {
            LhsExpr = symExpr;
        }

        internal MathInfo ToSym(ITypeComparer typeComparer)
        {
            // This produces In(LhsExpr, Set(instances)), the same shape that ExtractCondition
            // reads back.
            MathInfo instanceListExpr = new(NamesCore.Set, typeInstanceList, null, Predefined.TypeObject, typeComparer);
            return new MathInfo(NamesCore.In, MathCommon.GetParameters(LhsExpr, instanceListExpr, null, null, null),
                null, Predefined.TypeVoid, typeComparer);
        }

        /// <summary>
        /// Only the instance sets are compared, not LhsExpr. A count mismatch fails at once, and
        /// otherwise every instance of the other condition must be present here.
        /// </summary>
        internal bool IsSameAs(TypeCondition condition)
        {
            if (condition.typeInstanceList.Count != typeInstanceList.Count)
                return false;

            HashSet<MathInfo> typeExprList = new(TypeInstanceList);
            foreach (var nxtExpr in condition.TypeInstanceList)
            {
                if (!typeExprList.Contains(nxtExpr))
                    return false;
            }

            return true;
        }
    }
    #endregion

    #region TypeConditionList
    internal class TypeConditionList
    {
        /// <summary>
        /// Keyed by TypeCondition.Key, so each key holds at most one condition. Dictionary.Add
        /// throws on a duplicate key throughout this class.
        /// </summary>
        protected Dictionary<MathInfo, TypeCondition> conditions = new();

        public TypeConditionList(MathInfo symExpr)
        {
            // A TypeConditionList or PlainList expression contributes each of its parameters as a
            // condition, and any other expression is read as a single condition.
            if (symExpr.NameID == NamesTest.TypeConditionList || symExpr.NameID == NamesCore.PlainList)
            {
                foreach (MathInfo nxtCondition in symExpr.Parameters)
                    ExtractCondition(nxtCondition);
            }
            else
            {
                ExtractCondition(symExpr);
            }
        }

        private void ExtractCondition(MathInfo conditionExpr)
        {
            // Only In expressions with exactly two parameters are taken. The parameters of the
            // right-hand side become the instances, and anything else is silently ignored.
            if (conditionExpr.NameID == NamesCore.In && conditionExpr.ParameterCount == 2)
            {
                MathInfo lhs = conditionExpr.Parameter(1);
                MathInfo rhsKey = conditionExpr.Parameter(2);
                TypeCondition nxtSet = new(lhs, rhsKey.Parameters);
                conditions.Add(nxtSet.Key, nxtSet);
            }
        }

        public TypeConditionList() { }

        public TypeConditionList(TypeConditionList conditionList)
        {
            foreach (TypeCondition nxtCondition in conditionList.conditions.Values)
            {
                TypeCondition copyCondition = new(nxtCondition);
                conditions.Add(copyCondition.Key, copyCondition);
            }
        }

        #region Methods

        internal IEnumerable<TypeCondition> Items { get { return conditions.Values; } }

        internal void Add(IEnumerable<TypeCondition> add)
        {
            foreach (var nxtItem in add)
                conditions.Add(nxtItem.Key, nxtItem);
        }

        internal void Add(TypeCondition condition)
        {
            conditions.Add(condition.Key, condition);
        }

        internal void Remove(MathInfo key)
        {
            conditions.Remove(key);
        }

        internal bool TryGetValue(MathInfo key, out TypeCondition condition)
        {
            return conditions.TryGetValue(key, out condition);
        }

        internal bool ContainsKey(MathInfo key)
        {
            return conditions.ContainsKey(key);
        }

        public override string ToString()
        {
            return string.Format("TypeConditionList - {0}", conditions.Count);
        }
        #endregion

        /// <summary>
        /// The condition keyed by uniqueType is dropped first, and uniqueType is then replaced by
        /// typeExpr inside the instances of every remaining condition.
        /// </summary>
        internal void Update(MathInfo uniqueType, MathInfo typeExpr)
        {
            if (conditions.ContainsKey(uniqueType))
                conditions.Remove(uniqueType);

            foreach (TypeCondition nxtCondition in conditions.Values)
            {
                nxtCondition.MakeSubstitutions(uniqueType, typeExpr);
            }
        }

        internal void Substitute(MathInfo uniqueType, MathInfo typeExpr, bool includeResultType, ITypeComparer typeComparer)
        {
            conditions.TryGetValue(uniqueType, out var condition);
            if (condition != null)
            {
                conditions.Remove(uniqueType);
                // Either way, the new Key is typeExpr, because Key unwraps ResultType(typeExpr).
                // Re-adding under that key throws if typeExpr already has a condition.
                condition.LhsExpr = includeResultType ? new MathInfo(NamesCore.ResultType, MathCommon.GetParameters(typeExpr, null, null, null, null), null, Predefined.TypeType, typeComparer) :
                    typeExpr;
                conditions.Add(condition.Key, condition);
            }
        }

        internal TypeCondition Get(MathInfo rhsKey)
        {
            return conditions.ContainsKey(rhsKey) ? conditions[rhsKey] : null;
        }

        internal MathInfo ToSym(ITypeComparer typeComparer)
        {
            IEnumerable<MathInfo> conditionList = from nxtCondition in conditions.Values select nxtCondition.ToSym(typeComparer);
            return new MathInfo(NamesTest.TypeConditionList, conditionList, null, Predefined.TypeObject, typeComparer);
        }

        /// <summary>
        /// Evaluated lazily. It yields Equal(Key, instance) once for every instance of every
        /// condition, so two conditions with 2 and 3 instances yield 5 equalities.
        /// </summary>
        internal IEnumerable<MathInfo> InstanceEqualities(ITypeComparer typeComparer)
        {
            foreach (var nxtCondition in Items)
            {
                foreach (var nxtTypeInst in nxtCondition.TypeInstanceList)
                {
                    IEnumerable<MathInfo> paramList = MathCommon.GetParameters(nxtCondition.Key, nxtTypeInst, null, null, null);
                    yield return new MathInfo(NamesLogic.Equal, paramList, null, Predefined.TypeBool, typeComparer);
                }
            }
        }

        /// <summary>
        /// Returns Equal(Key, instance) for the first unfinished key whose instance contains a type
        /// variable or map that isn't finished yet. It returns null when no such pair exists, and
        /// the search follows dictionary enumeration order.
        /// </summary>
        internal MathInfo NextInstanceEquality(HashSet<MathInfo> doneVarList, ITypeComparer typeComparer)
        {
            foreach (var nxtCondition in Items)
            {
                if (!doneVarList.Contains(nxtCondition.Key))
                {
                    foreach (var nxtTypeInst in nxtCondition.TypeInstanceList)
                    {
                        List<MathInfo> varInstanceList = new(TypeFunctions.GetExprVariables(nxtTypeInst));

                        foreach (var nxtInst in varInstanceList)
                        {
                            if (!doneVarList.Contains(nxtInst) && IsCategoryIncluded(nxtInst))
                            {
                                IEnumerable<MathInfo> paramList = MathCommon.GetParameters(nxtCondition.Key, nxtTypeInst, null, null, null);
                                return new MathInfo(NamesLogic.Equal, paramList, null, Predefined.TypeBool, typeComparer);
                            }
                        }
                    }
                }
            }

            return null;
        }

        private bool IsCategoryIncluded(MathInfo typeVar)
        {
            TypeCategory typeCategory = DefinedType.GetVariableCategory(typeVar);
            if (typeCategory == TypeCategory.TypeVariable || typeCategory == TypeCategory.Map)
                return true;

            return false;
        }

        internal void Clear()
        {
            conditions.Clear();
        }
    }
    #endregion
}
