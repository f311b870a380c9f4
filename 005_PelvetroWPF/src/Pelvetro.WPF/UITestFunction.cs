/*
 * Runs the UI test steps given as this function's single argument and collects what they return.
 * Execute takes steps lazily from GetSteps and runs each one against the context's data provider
 * and UI context, keeping the non-null results as one list value.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Pelvetro.WPF
{
    class UITestFunction : FunctionBase
    {
        public UITestFunction() : base(NamesUITest.UITest)
        {
            Group = InternalFunctionGroup.UserInterface;
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Object);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            MathInfo result = null;
            NamedTimer nt = SymTimer.Start("UITest");

            // Any other argument count records an error and returns null.
            if (exprInfo.ParameterCount == 1)
            {
                var elements = new List<MathInfo>();
                foreach (var step in GetSteps(exprInfo.Parameter(1)))
                {
                    // The as-cast yields null when the provider is not an IDataProvider, and that
                    // null is passed to the step.
                    var provider = context.DataProvider as IDataProvider;
                    var evt = step.Execute(provider, context.UIContext);
                    if(evt != null)
                    {
                        elements.Add(evt);
                    }
                }

                // With no non-null results, the return value is null, not an empty list.
                if(elements.Count > 0)
                {
                    result = new MathInfo(NamesCode.List, elements, null, Predefined.TypeObject, context.TypeComparer);
                }
            }
            else
            {
                context.AddError(new ErrorMessage("The UITest function must have one parameter."));
            }

            nt.Stop();
            return result;
        }

        /// <summary>
        /// Steps are created one at a time as Execute iterates, so creation and execution
        /// alternate. A List argument gives one step per element; any other value is a single step;
        /// steps for which CreateStep returns null are skipped.
        /// </summary>
        private IEnumerable<UITestStep> GetSteps(MathInfo param)
        {
            if(param.NameID == NamesCode.List)
            {
                foreach(var mathInfo in param.Parameters)
                {
                    var step = UITestStep.CreateStep(mathInfo);
                    if(step != null)
                    {
                        yield return step;
                    }
                }
            }
            else
            {
                var step = UITestStep.CreateStep(param);
                if (step != null)
                {
                    yield return step;
                }
            }
        }
    }

}
