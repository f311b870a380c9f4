/*
 * Lists the distinct variables of its single argument, bound ones included, as a code list of
 * Object-typed name expressions. Any other argument count adds an error and returns null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    class VariablesFunction : FunctionBase
    {
        public VariablesFunction()
            : base(NamesInternal.Variables)
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The Variables function must have one parameter."));
                return null;
            }
            // The HashSet removes names that Variables yields more than once.
            return MathCommon.NewCodeList(
                new HashSet<int>(VariableFunctions.Variables(exprInfo.Parameter(1), context.TypeComparer))
                .Select(v => new MathInfo(v, Predefined.TypeObject.NameID)), context.TypeComparer);
        }
    }
}
