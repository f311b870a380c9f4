/*
 * Tracks the candidate types still allowed for one type variable from a TypeCondition. It keeps a
 * copy of the starting candidates and exposes the current set as an Equal expression.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class TypeSet : ISym
    {
        public MathInfo Variable;
        public HashSet<MathInfo> StartingSet;
        public HashSet<MathInfo> CurrentSet = new HashSet<MathInfo>();
        public TypeCondition Condition;

        public TypeSet(TypeCondition condition)
        {
            Condition = condition;
            Variable = condition.Key;
            foreach (var instance in condition.TypeInstanceList)
            {
                CurrentSet.Add(instance);
            }

            // A separate copy, so later Updates do not change StartingSet.
            StartingSet = new HashSet<MathInfo>(CurrentSet);
        }

        /// <summary>
        /// Only a change in size counts. A new set with the same count is ignored and false is
        /// returned, even if its members differ.
        /// </summary>
        public bool Update(HashSet<MathInfo> newCurrentSet)
        {
            if (newCurrentSet.Count != CurrentSet.Count)
            {
                CurrentSet = newCurrentSet;
                return true;
            }
            return false;
        }

        public MathInfo ToSym(ITypeComparer typeComparer)
        {
            var setExpr = new MathInfo(NamesCore.Set, CurrentSet,
                null, Predefined.TypeObject, typeComparer);
            return new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(Variable, setExpr),
                null, Predefined.TypeBool, typeComparer);
        }

        public override string ToString()
        {
            return $"TypeSet - {Variable.ToString()}";
        }
    }
}
