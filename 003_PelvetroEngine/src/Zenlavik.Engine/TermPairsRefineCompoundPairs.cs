
/*
 * Registers the compound-pair refinement test under a name in the Test namespace and selects
 * RefineCompoundPairs for the shared Execute.
 */
namespace Zenlavik.Engine
{
    internal class TermPairsRefineCompoundPairs : TermPairsRefineBase
    {
        public TermPairsRefineCompoundPairs() :
            base(MathCommon.NameList.RegisterName("TermPairsRefineCompoundPairs", "Test"))
        {
            whichFunction = TypeVariableFunction.RefineCompoundPairs;
        }
    }
}
