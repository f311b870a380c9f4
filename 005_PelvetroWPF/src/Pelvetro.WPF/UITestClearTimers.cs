/*
 * Takes no arguments, resets every SymTimer through SymTimer.ClearAll and then hands its own
 * expression back as the step result.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System.Threading;

namespace Pelvetro.WPF
{
    public class UITestClearTimers : UITestStep
    {
        public UITestClearTimers(MathInfo expr)
            : base(expr)
        { }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            SymTimer.ClearAll();
            return expr; // return the expression so Pelvetro considers the UITest correct
        }

        protected override void ValidateExpr()
        {
            // Any argument makes the step invalid, so UITestStep.Execute returns null and no timer
            // is cleared.
            valid = expr.ParameterCount == 0;
        }
    }
}
