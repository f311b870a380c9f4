
/*
 * Registers the type union or intersection pair refinement test in the Test namespace and selects
 * the matching mode for the shared Execute.
 */
namespace Zenlavik.Engine
{
    internal class TermPairsRefineTypeUnionOrIntersectionPairs :
        TermPairsRefineBase
    {
        public TermPairsRefineTypeUnionOrIntersectionPairs() :
            base(MathCommon.NameList.RegisterName(
                "TermPairsRefineTypeUnionOrIntersectionPairs", "Test"))
        {
            whichFunction = TypeVariableFunction.RefineTypeUnionOrIntersectionPairs;
        }
    }
}
