/*
 * Enumerates fourteen named operations for refining type variables and pairs, from
 * RefineCompoundPairs through UpdatResultTypePairs, with each value naming one step.
 */
namespace Zenlavik.Engine
{
    public enum TypeVariableFunction
    {
        RefineCompoundPairs,
        RefineTypeUnionOrIntersectionPairs,
        RemoveUnneededPairs,
        Refine,
        RefineTypeVariables,
        RefineMapTypeVariables,
        RefineSingleInstanceTypeVariables,
        RefineResultTypeVariables,
        RefineRemainingResultTypeVariables,
        RefineVariableSubtypeMap,
        RefineConnectedMapTerms,
        ExtractTypeVariable,
        SimplifyTypeFunctionSettings,
        UpdatResultTypePairs
    }
}
