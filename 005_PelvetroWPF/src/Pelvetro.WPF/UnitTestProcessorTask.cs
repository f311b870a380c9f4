/*
 * Evaluates one UnitTestInfo and writes its status, actual result and error message back into that
 * same object. Run collects the test's declarations and builds a type comparer and a dedicated
 * MathContext from them. It then infers types for the test expression, builds an executable form
 * and evaluates it. Callers read Details and OverflowStack after Run to update the UI. Any
 * exception other than ThreadAbortException turns into an Error status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    internal class UnitTestProcessorTask : SymTaskBase
    {
      protected UnitTestConfiguration config;
      protected IObjectDataProvider dataProvider;
      protected UnitTestInfo info;

      public ExecutionDetailUnitTest Details;
      public List<OverflowEntry> OverflowStack;

      public override SymTaskType TaskType { get { return SymTaskType.UnitTest; } }

      public UnitTestProcessorTask(UnitTestInfo info, MathContext context, UnitTestConfiguration config, IObjectDataProvider dataProvider, INotifyTask notifyTask) : base(context.Cancel)
      {
        this.info = info;
        this.config = config;
        this.dataProvider = dataProvider;
        NotifyTask = notifyTask;
      }

      public override void Run(SynchronizationContext uiContext)
      {
        // A task cancelled before it runs goes back to New, so it does not stay shown as Running.
        if (WasCanceled)
          info.TestStatus = UnitTestStatus.New;
        else
        {
          // The result is cleared first, so the catch block can tell whether an earlier step
          // already recorded one.
          info.ActualResult = null;
          try
          {
            // collect all of the declarations for the test case
            MathOnlyObj decl = info.GetDeclarations(dataProvider, config.BindingList);
            ITypeComparer comparer = dataProvider.GetTypeComparer(decl);
            // Of the context passed to the constructor, only its canceler is used. The comparer
            // and the details setting here come from the data provider.
            MathContext unitTestContext = new MathContext(cancel, dataProvider, comparer, dataProvider.CalculationDetailsStatus)
            {
              BuildUnitTest = true,
              UIContext = uiContext
            };

            // build an execution tree for the unit test
            MathInfo matchingInfo = TypeInferencer.Inference(info.UnitTestExpression, comparer);
            DetailBuilder db = null;
            // Details and the DetailBuilder exist only when details are on. Otherwise db stays
            // null, and the later db?.Root call is skipped.
            if (unitTestContext.DetailsStatus == ExecDetailStatus.DetailsOn)
            {
              Details = new ExecutionDetailUnitTest(matchingInfo);
              db = new DetailBuilder(Details);
            }

            // Build errors give Error and keep the overflow stack. If the build produces no valid
            // unit test, the status is NotUnitTest when there is no notify task and Error
            // otherwise.
            MathInfo info0 = ExprBuilder.BuildExecutableUnitTest(matchingInfo, unitTestContext, config.BindingList);
            if (unitTestContext.HasError)
            {
              info.TestStatus = UnitTestStatus.Error;
              OverflowStack = unitTestContext.OverflowStack;
            }

            // if the unit test info didn't result in a result, there was probably something wrong with the test info itself
            else if (!UnitTestInfo.ValidUnitTest(info0))
              info.TestStatus = NotifyTask == null ? UnitTestStatus.NotUnitTest : UnitTestStatus.Error;
            else
            {
              // now evaluate the test case
              MathInfo info1 = unitTestContext.Builder.Build(info0, null, unitTestContext, db) ?? Predefined.CodeNull;

              // finally check the results
              if (!cancel.Canceled)
              {
                // If cancellation happens during evaluation, this block is skipped and the status
                // and result stay as they were before evaluation.
                OverflowStack = unitTestContext.OverflowStack;
                db?.Root.SetResult(info1);
                // For example, a UnitTestResult whose first parameter is True and whose second is
                // 5 gives Passed with ActualResult 5. A first parameter other than True gives
                // Failed.
                if (info1.NameID == NamesCode.UnitTestResult && info1.ParameterCount == 3)
                {
                  MathInfo passinfo = info1.Parameter(1);
                  MathInfo resultinfo = info1.Parameter(2);
                  info1.Parameter(3);
                  info.TestStatus = passinfo.NameID == NamesLogic.True ? UnitTestStatus.Passed : UnitTestStatus.Failed;
                  info.ActualResult = new MathOnlyObj(resultinfo);

                  // Even with a well-formed result, an error status on the context overrides
                  // Passed or Failed with Error, using the first error message.
                  if (unitTestContext.Status == MathTaskStatus.Error)
                  {
                    info.ErrorMessage = unitTestContext.ErrorMessages.First();
                    info.TestStatus = UnitTestStatus.Error;
                  }
                }
                else
                {
                  // Anything other than a three-parameter UnitTestResult is an Error, and the
                  // returned expression is kept so it can be shown as the actual result.
                  info.ErrorMessage = new ErrorMessage("Returned expression is not a valid unit test result");
                  info.ActualResult = new MathOnlyObj(info1);
                  info.TestStatus = UnitTestStatus.Error;
                }
              }
            }
          }

          // any exceptions lead to execution errors
          catch (Exception e)
          {
            // A ThreadAbortException leaves the info untouched.
            if (!(e is ThreadAbortException))
            {
              info.TestStatus = UnitTestStatus.Error;
              // A result already recorded before the exception is kept. CodeNull fills the slot
              // only when none was recorded.
              if (info.ActualResult == null)
                info.ActualResult = new MathOnlyObj(Predefined.CodeNull);
              info.ErrorMessage = new ExceptionErrorMessage("Exception", e);
              // Details is null when details are off, so the error is then stored only in the
              // info.
              if (Details != null)
                Details.AddError(info.ErrorMessage);
            }
          }
        }
      }

      public override string ToString()
      {
        return string.Format("UnitTestProcessorTask {0}", ID);
      }

      public override void UpdateUIError(object state)
      {
      }
    }
}
