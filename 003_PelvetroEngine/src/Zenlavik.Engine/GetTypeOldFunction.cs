/*
 * Same pipeline as GetType, but terms come from GetTermListOld, which takes the whole context and
 * yields a TermListV44. The typed result goes through the same GetTypeObject.
 */
namespace Zenlavik.Engine
{
    internal class GetTypeOldFunction : GetTypeBase
    {
        public GetTypeOldFunction()
            : base(NamesCore.GetTypeOld)
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(( "The GetTypeOld function must have one or two parameters.")));
                return null;
            }
            // The whole call expression, not just its argument, is wrapped before inference.
            exprInfo = new MathInfo(new MathOnlyObj(exprInfo), context.TypeComparer);

            TermListV44 terms = GetTermListOld(exprInfo, context);
            TypeSolution solution = terms.Solution;

            MathInfo typedExprInfo = terms.Expr.ApplyTypes(solution.ResultTypes, Predefined.TypeObject);

            return GetTypeObject(typedExprInfo, context.TypeComparer);
        }
    }
}
