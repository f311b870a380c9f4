
/*
 * Two concrete term-pair functions that differ only in the name id passed to the base class and in
 * the processing mode and display name they set.
 */
namespace Zenlavik.Engine
{
    internal class GetRefineCompoundFunction : GetRefinedTermPairsFunction
    {
        public GetRefineCompoundFunction() : base(NamesCore.GetRefineCompound)
        {
            processing = TypeInferenceProcessing.RefineCompound;
            functionName = "GetRefineCompound";
        }
    }

    internal class GetRefineResultsFunction : GetRefinedTermPairsFunction
    {
        public GetRefineResultsFunction() : base(NamesCore.GetRefineResults)
        {
            processing = TypeInferenceProcessing.RefineResults;
            functionName = "GetRefineResults";
        }
    }

}
