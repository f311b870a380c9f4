/*
 * Hands out fresh integer-typed names made of a prefix and a per-instance counter, registering
 * each in the shared name list under "TypeVariables". Names from NextOrderVariable are also kept
 * and exposed through OrderVariables, and IsOrderVariable recognises them by their prefix.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public class OrderVariableProvider
    {
        private const string orderVarPrefix = ".O";
        private const string multOrderVarPrefix = ".n";
        
        private readonly List<MathInfo> orderVariables = new List<MathInfo>();
        private int orderVariableIndex;
        private int multOrderVariableIndex;

        public IEnumerable<MathInfo> OrderVariables { get { return this.orderVariables; } }

        internal static bool IsOrderVariable(MathInfo expr)
        {
            string name = MathCommon.NameList.GetName(expr.NameID);
            // The length check keeps Substring from throwing on names shorter than the
            // two-character prefix.
            return name.Length >= 2 && name.Substring(0, 2) == orderVarPrefix;
        }

        internal MathInfo NextOrderVariable()
        {
            string name = orderVarPrefix + orderVariableIndex;
            orderVariableIndex++;
            MathInfo info = new MathInfo(MathCommon.NameList.RegisterName(name, "TypeVariables"), NamesTypes.Integer);
            this.orderVariables.Add(info);
            return info;
        }

        internal MathInfo NextMultipleOrderVariable()
        {
            string name = multOrderVarPrefix + multOrderVariableIndex;
            multOrderVariableIndex++;
            // Unlike NextOrderVariable, the result is not added to orderVariables, so
            // OrderVariables never lists these names.
            return new MathInfo(MathCommon.NameList.RegisterName(name, "TypeVariables"), NamesTypes.Integer);
        }
    }
}
