using Zenlavik.Core.Output;
using Zenlavik.Log;

namespace Zenlavik.Engine
{
    internal class TermPairsRemoveInvalidPairs : TermPairsRefineBase
    {
        public TermPairsRemoveInvalidPairs() :
            base(MathCommon.NameList.RegisterName(
                "TermPairsRemoveInvalidPairs", "Test"))
        {
            whichFunction = TypeVariableFunction.RemoveUnneededPairs;
        }

    }
}
