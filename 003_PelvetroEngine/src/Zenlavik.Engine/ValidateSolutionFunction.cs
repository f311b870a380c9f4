/*
 * Implements ValidateSolution: requires one or two arguments and passes the whole call, unwrapped,
 * to ValidateExpression, whose null result for invalid Lists is returned as is.
 */
namespace Zenlavik.Engine
{
    internal class ValidateSolutionFunction : ValidateSolutionBase
    {
        public ValidateSolutionFunction()
            : base(NamesCore.ValidateSolution)
        {

        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(("The ValidateSolution function must have one or two parameters.")));
                return null;
            }
            ITypeComparer typeComparer = context.TypeComparer;

            return ValidateExpression(exprInfo, typeComparer, context);
        }
    }
}
