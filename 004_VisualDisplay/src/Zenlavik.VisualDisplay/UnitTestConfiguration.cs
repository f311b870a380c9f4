/*
 * Holds the let-declaration bindings that a unit test module produces for a given data provider.
 */
namespace Zenlavik.VisualDisplay
{
    using Zenlavik.Engine;

    public class UnitTestConfiguration
    {
        public MathBindingList BindingList;

        public UnitTestConfiguration(UnitTest unitTestModule, IObjectDataProvider dataProvider)
        {
            BindingList = unitTestModule.GetLetDeclarations(dataProvider);
        }
    }
}
