/*
 * Implements GetTypeErrors: after checking for exactly one argument, it wraps the call, runs type
 * inference, applies the solved types to the expression, and returns GetTypeErrorList's result for
 * the typed tree.
 */
namespace Zenlavik.Engine
{
    internal partial class GetTypeErrorsFunction : TypeFunctionBase
    {
        public GetTypeErrorsFunction()
            : base(NamesCore.GetTypeErrors)
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            // A wrong argument count is reported on the context and yields null.
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage(("The GetTypeErrors function must have one parameter.")));
                return null;
            }

            exprInfo = new MathInfo(new MathOnlyObj(exprInfo), context.TypeComparer);

            TermListV45 terms = GetTermList(exprInfo, context.TypeComparer);
            TypeSolution solution = terms.Solution;

            // Solved types must be written onto the tree before the error list is built from it.
            MathInfo typedExprInfo = terms.Expr.ApplyTypes(solution.ResultTypes, Predefined.TypeObject);

            return GetTypeErrorList(typedExprInfo);

        }
    }
}
