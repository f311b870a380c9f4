/*
 * Registry of the built-in internal functions, listed alphabetically by class name. Callers
 * enumerate it to obtain the function objects. Functions defined elsewhere become available
 * through this registry only when a yield line is added for them. Test-only functions are supplied
 * by separate registries such as TypeInferencerTestFunctions and RenderingTestFunctions.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

public static class GetBuiltInFunctions
{
    /// <summary>
    /// Because this is an iterator, each enumeration constructs a new instance of every function.
    /// Enumerating twice therefore produces two separate sets of objects rather than shared ones.
    /// Nothing is built until the sequence is enumerated. The yield order is the order callers
    /// receive the functions, so anything that depends on that order changes if lines are
    /// reordered.
    /// </summary>
    public static IEnumerable<IInternalFunction> GetFunctions()
    {
        yield return new AssertFunction();
        yield return new AssertListFunction();
        yield return new BindingsFunction();
        yield return new CompareTextFunction();
        yield return new ContainsTypeErrorFunction();
        yield return new ConvertToLettersFunction();
        yield return new ConvertToRomanNumeralFunction();
        yield return new ConvertToRomanNumeralSmallFunction();
        yield return new ElseListFunction();
        yield return new EvaluateFunction();
        yield return new ExecuteFunction();
        yield return new FreeVariablesFunction();
        yield return new FromDataFunction();
        yield return new GetNamespaceFunction();
        yield return new GetObjectDefinitionFunction();
        yield return new GetObjectListFunction();
        yield return new GetSciNumFunction();
        yield return new GetTermFunction();
        yield return new GetTypeInternalFunction();
        yield return new GreatestPowerFactor();
        yield return new HasValueFunction();
        yield return new InsertFunction();
        yield return new IntegerEvaluateFunction();
        yield return new IsDotTypeFunction();
        yield return new IsFunctionFunction();
        yield return new IsMovedNamespaceFunction();
        yield return new IsSameNameFunction();
        yield return new LambdaAbstractionFunction();
        yield return new NextVariableFunction();
        yield return new OnParametersFunction();
        yield return new OrderByNameFunction();
        yield return new ParameterCountFunction();
        yield return new PatternVariableFunction();
        yield return new PreviousVariableFunction();
        yield return new PropertiesFunction();
        yield return new RemoveDuplicatesFunction();
        yield return new ReplaceAtFunction();
        yield return new ReplaceNamespaceFunction();
        yield return new SetNamespaceFunction();
        yield return new SortFunction();
        yield return new SubstituteFunction();
        yield return new TextToTokensFunction();
        yield return new TokensToTextFunction();
        yield return new TokenToExpression();
        yield return new ToDataFunction();
        yield return new UnitTestFunction();
        yield return new ValueOfFunction();
        yield return new VariablesFunction();
    }
}
