
/*
 * Registers this test in the Test namespace and selects RemoveUnneededPairs, which FunctionName
 * reports under this class's name.
 */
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
