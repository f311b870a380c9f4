namespace Zenlavik.Engine
{
    /// <summary>
    /// Selects which inference stage runs. All is 0, so a default value runs every stage.
    /// </summary>
    public enum TypeInferenceProcessing
    {
        All = 0,                // Does GenerateTermPair, ApplyRefinement (1st OrderTermPairs), and GenerateTypeSets
        TypeDefinitions,        // Does nothing
        TermPairs,              // Does GenerateTermPair
        RefineOrder,            // Does ApplyRefinement (1st OrderTermPairs)
        RefineCompound,         
        RefineTermPairs,
        RefineTermPairs2,
        RefineTermPairs3,
        RefineTermPairsPartial,
        RefineResults,
        TypeSets,               // Does GenerateTypSets
    }

    internal enum TermPairIndexType
    {
        Subtype = 0,
        ParentType,
    }

    /// <summary>
    /// None is 0, the default when neither side holds a variable.
    /// </summary>
    internal enum TermPairVariableType
    {
        None = 0,
        LeftSimple,         // Location Variable
        RightSimple,
        LeftComplex,        // <TYPE> or Map definition
        RightComplex,
        LeftIsResultType,
    }
}
