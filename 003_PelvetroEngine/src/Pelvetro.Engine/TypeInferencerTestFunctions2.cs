/*
 * Exposes two test functions registered under the Test name group. TypeEvaluate forwards its
 * single argument to EvaluateType.Evaluate. ConvertTypeIntersectionToUnion forwards its argument
 * to TypeFunctions.ConvertIntersectionOfUnion with the context's comparer.
 */
namespace Pelvetro.Engine;

using System.Collections.Generic;

/// <summary>
/// Used to check the convert type to list functions.
/// </summary>
public static class TypeInferencerTestFunctions2
{
    /// <summary>
    /// Build the functions.
    /// </summary>
    public static IEnumerable<IInternalFunction> GetFunctions()
    {
        yield return new TypeEvaluate();
        yield return new ConvertTypeIntersectionToUnionFunction();
    }
}

internal class TypeEvaluate
    : FunctionBase
{
    /// <summary>
    /// The same constant supplies the registered name and the function name in the argument-count
    /// error message, so renaming it changes both.
    /// </summary>
    private const string fnName = "TypeEvaluate";

    public TypeEvaluate()
        : base(MathCommon.NameList.RegisterName(fnName, "Test"))
    {

    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(new ErrorMessage($"The {fnName} function must have one parameter."));
            return null;
        }

        // Behaves like the built-in EvaluateType function, passing the context and detail builder
        // through, but is registered under the Test group.
        return EvaluateType.Evaluate(exprInfo.Parameter(1), context, details);
    }
}

internal class ConvertTypeIntersectionToUnionFunction
    : FunctionBase
{
    private const string fnName = "ConvertTypeIntersectionToUnion";

    public ConvertTypeIntersectionToUnionFunction()
        : base(MathCommon.NameList.RegisterName(fnName, "Test"))
    {
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(new ErrorMessage($"The {fnName} function must have one parameter."));
            return null;
        }

        return TypeFunctions.ConvertIntersectionOfUnion(exprInfo.Parameter(1), context.TypeComparer);
    }
}
