namespace Pelvetro.Engine;


/// <summary>
/// Function to validate the type solution.
/// This function is used to validate the most-specific solution.
/// </summary>
internal class ValidateSolutionFunction
    : ValidateSolutionBase
{
    public ValidateSolutionFunction() : base(NamesCore.ValidateSolution) { }

    /// <summary>
    /// Accepts one or two parameters; any other count records an error and returns null instead of
    /// throwing. The solution is checked with the context's type comparer.
    /// </summary>
    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
        {
            context.AddError(new ErrorMessage("The ValidateSolution function must have one or two parameters."));
            return null;
        }

        ITypeComparer typeComparer = context.TypeComparer;

        MathInfo result = ValidateExpression(exprInfo, typeComparer, context);

        return result;
    }
}
