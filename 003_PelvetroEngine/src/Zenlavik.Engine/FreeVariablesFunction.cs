/*
 * Lists the distinct free variables of its single argument as a code list of Object-typed name
 * expressions; any other argument count adds an error and returns null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    class FreeVariablesFunction : FunctionBase
    {
        public FreeVariablesFunction()
            : base(NamesInternal.FreeVariables)
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The FreeVariables function must have one parameter."));
                return null;
            }
            // The HashSet drops repeated name IDs, because FreeVariables yields a name once for
            // each occurrence.
            return MathCommon.NewCodeList(
                new HashSet<int>(VariableFunctions.FreeVariables(exprInfo.Parameter(1), context.TypeComparer))
                .Select(v => new MathInfo(v, Predefined.TypeObject.NameID)), context.TypeComparer);
        }
    }
}
