/*
 * Type query registered under the GetTypeWithRequiredType name id. It requires exactly two
 * parameters, reporting an error and returning null otherwise, and delegates the work to the
 * inherited ExecuteGetType.
 */
namespace Zenlavik.Engine
{
    internal class GetTypeWithRequiredType :GetTypeFunction
    {
        public GetTypeWithRequiredType() : base(NamesCore.GetTypeWithRequiredType)
        {

        }

        public override MathInfo Execute(MathInfo exprInfo,
        MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(
                    $"The GetTypeWithRequiredType function must have two parameters."));
                return null;
            }

            return ExecuteGetType(exprInfo, context.TypeComparer);
        }

    }
}
