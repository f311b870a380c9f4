/*
 * Gathers the twelve type inference test functions, from GetTypeDefinitions to HasTypeError, into
 * one sequence.
 */
using System.Collections.Generic;
using MathCommon;

namespace Zenlavik.Engine
{
    public static class TypeInferencerTestFunctions
    {
        /// <summary>
        /// Because this is an iterator, each enumeration creates new function objects, so
        /// enumerating twice gives distinct instances.
        /// </summary>
        public static IEnumerable<IInternalFunction> GetFunctions()
        {
            yield return new GetTypeDefinitionsFunction();
            yield return new GetTermPairsFunction();
            yield return new GetRefineOrderFunction();
            yield return new GetRefinedTermPairsFunction();
            yield return new GetRefinedTermPairs2Function();
            yield return new GetRefinedTermPairs3Function();
            yield return new GetTypeFunction();
            yield return new GetTypeOldFunction();
            yield return new GetTypeErrorsFunction();
            yield return new ValidateSolutionFunction();
            yield return new ValidateMostGeneralFunction();
            yield return new HasTypeErrorFunction();
        }
    }
}
