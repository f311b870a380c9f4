using Zenlavik.Core.Output;
using Zenlavik.Log;

namespace Zenlavik.Engine
{
    internal class GetRefineCompoundFunction : GetRefinedTermPairsFunction
    {
        public GetRefineCompoundFunction() : base(NamesCore.GetRefineCompound)
        {
            processingSetting = TypeInferenceProcessing.RefineCompound;
            functionName = "GetRefineCompound";
        }
    }

    internal class GetRefineResultsFunction : GetRefinedTermPairsFunction
    {
        public GetRefineResultsFunction() : base(NamesCore.GetRefineResults)
        {
            processingSetting = TypeInferenceProcessing.RefineResults;
            functionName = "GetRefineResults";
        }
    }

}
