/*
 * Returns the first generated name after the first argument that is absent from the names in the
 * second argument's list. Any argument count other than two is an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    internal class NextVariableFunction : FunctionBase
    {
        public NextVariableFunction() : base(NamesInternal.NextVariable)
        {

        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage("The NextVariable function must have two parameters."));
                return null;
            }
            MathInfo var = exprInfo.Parameter(1);
            // A non-variable first argument is kept only if it is a parameterless Local name.
            // Otherwise generation starts from the Local name a, so the first candidate is b.
            if (!var.IsVariable)
            {
                if (var.Namespace != "Local" || var.ParameterCount > 0)
                {
                    var = TypeInferencer.Inference(new MathOnlyObj(MathCommon.NameList.RegisterName("a", "Local")), context.TypeComparer, null);
                }
            }

            MathInfo exprVars = exprInfo.Parameter(2);
            HashSet<int> usedVarSet = new HashSet<int>();
            // Only a List contributes used names; any other second argument leaves the set empty.
            if (exprVars.NameID == NamesCode.List)
            {
                foreach (MathInfo p in exprVars.Parameters)
                {
                    usedVarSet.Add(p.NameID);
                }
            }
            MathInfo nextVar = VariableFunctions.GenerateNext(var);
            // Example: from x with used list (y, z), y and z are skipped and a1 is returned.
            while (usedVarSet.Contains(nextVar.NameID))
            {
                nextVar = VariableFunctions.GenerateNext(nextVar);
            }
            return nextVar;
        }

    }
}
