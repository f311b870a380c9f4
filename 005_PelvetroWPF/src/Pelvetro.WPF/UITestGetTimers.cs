/*
 * Takes no argument, and its execution always returns CoreNone without reading any timer. Any
 * argument makes it invalid, so Execute returns null.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System.Threading;

namespace Pelvetro.WPF
{
    public class UITestGetTimers : UITestStep
    {
        public UITestGetTimers(MathInfo expr)
            : base(expr)
        { }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            return Predefined.CoreNone;
        }

        protected override void ValidateExpr()
        {
            valid = expr.ParameterCount == 0;
        }
    }
}
