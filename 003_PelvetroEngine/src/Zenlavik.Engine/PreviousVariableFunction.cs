/*
 * Returns the nearest name before the first argument that is absent from the second argument's
 * list. Returns null when the names run out.
 */
using System;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class PreviousVariableFunction : FunctionBase
    {
        public PreviousVariableFunction() : base(NamesInternal.PreviousVariable)
        {

        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage("The PreviousVariable function must have two parameters."));
                return null;
            }
            MathInfo var = exprInfo.Parameter(1);
            // A compound first argument returns null without an error.
            if (var.ParameterCount > 0)
            {
                return null;
            }
            HashSet<int> usedVarSet = new HashSet<int>();
            MathInfo exprVars = exprInfo.Parameter(2);
            if (exprVars.NameID == NamesCode.List)
            {
                foreach (MathInfo p in exprVars.Parameters)
                {
                    usedVarSet.Add(p.NameID);
                }
            }
            MathInfo nextVar = VariableFunctions.GeneratePrevious(var);
            // Example: from c with used list (b, a), both are skipped, GeneratePrevious of a
            // returns null, and null is returned.
            while (nextVar != null && usedVarSet.Contains(nextVar.NameID))
            {
                nextVar = VariableFunctions.GeneratePrevious(nextVar);
            }
            return nextVar;
        }

    }
}
