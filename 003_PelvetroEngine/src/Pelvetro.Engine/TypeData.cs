/*
 * Holds type variable settings, the original term pairs and a type condition list together.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    internal class TypeData
    {
        internal Dictionary<MathInfo, MathInfo> TypeVariableSettings;
        internal TermPairs OriginalPairsList;
        internal TypeConditionList ConditionList;
    }
}
