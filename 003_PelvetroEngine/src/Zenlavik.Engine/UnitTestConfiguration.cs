/*
 * Builds unit test bindings in two passes. The first collects entries whose expressions the data
 * provider reports as declarations. The second turns each Let declaration with two parameters into
 * a binding from the inferred parameter to the inferred value.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public class UnitTestConfiguration
    {
        public MathBindingList BindingList;
        public List<MathOnlyObj> Declarations = new List<MathOnlyObj>();

        public UnitTestConfiguration(UnitTest unitTestModule, IObjectDataProvider dataProvider)
        {
            // Collect unit test declarations
            foreach (var unitTest in unitTestModule.UnitTests)
            {
                if (dataProvider.IsDeclaration(unitTest.UnitTestExpression))
                    Declarations.Add(unitTest.UnitTestExpression);
            }

            // Create unit test bindings
            foreach (var declaration in Declarations)
            {
                if (declaration.NameID == NamesCore.Let && declaration.ParameterCount == 2)
                {
                    var parameterInfo = TypeInferencer.Inference(declaration.Parameter(1), dataProvider.TypeComparer, null);
                    var valueInfo = TypeInferencer.Inference(declaration.Parameter(2), dataProvider.TypeComparer, null);
                    var binding = new MathBinding(parameterInfo, valueInfo);
                    bool executionInDetail = dataProvider.CalculationDetailsStatus == ExecDetailStatus.DetailsOn;
                    // BindingList is created on the first Let binding, so it stays null when no
                    // declaration qualifies; detail tracking follows the provider's calculation
                    // details status.
                    if (BindingList == null) BindingList = new MathBindingList(dataProvider, executionInDetail);
                    BindingList.Add(binding);
                }
            }
        }
    }
}
