/*
 * Describes a deprecated entry by name ID and parameter count, carrying a replacement MathOnlyObj.
 * It also holds a list of excluded expressions, which starts empty rather than null.
 */
using Zenlavik.Engine;
using System.Collections.Generic;

namespace Zenlavik.DataController
{
    class DeprecatedUpdateObject
    {
        internal int NameID;
        internal int ParameterCount;
        internal MathOnlyObj Function;
        internal List<MathOnlyObj> ExcludedExpressions = new List<MathOnlyObj>();

        internal DeprecatedUpdateObject(int nameId, int parameterCount, MathOnlyObj function)
        {
            this.NameID = nameId;
            this.Function = function;
            this.ParameterCount = parameterCount;
        }
    }
}
