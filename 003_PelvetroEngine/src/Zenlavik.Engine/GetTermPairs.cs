/*
 * Term-pair function registered under the required-type name id. It rejects any call that does not
 * have exactly two parameters by adding an error and returning null; otherwise it delegates to the
 * inherited ExecuteGetTermPairs.
 */
namespace Zenlavik.Engine
{
    internal class GetTermPairs1Function : GetTermPairsFunction
    {
        public GetTermPairs1Function() : base(NamesCore.GetTermPairsWithRequiredType)
        {

        }

        public override MathInfo Execute(MathInfo exprInfo,
        MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(
                    $"The GetTermPairs function must have two parameters."));
                return null;
            }

            return ExecuteGetTermPairs(exprInfo, context.TypeComparer);
        }

    }
}
