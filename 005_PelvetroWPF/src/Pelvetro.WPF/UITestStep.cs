/*
 * Base for the UI test steps. A factory maps each test expression to a step class by its NameID,
 * and each step validates its arguments during construction. Execute runs the subclass's
 * ExecuteValid only for valid steps. Most subclasses marshal work to the UI thread with
 * SynchronizationContext.Send and store any exception in ex. Execute rethrows that exception on
 * the calling thread once the synchronous call has returned.
 */
using System;
using System.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public abstract class UITestStep
    {
        protected readonly MathInfo expr;
        /// <summary>
        /// False by default, so a ValidateExpr that only assigns true on success leaves a bad
        /// argument count invalid.
        /// </summary>
        protected bool valid;
        /// <summary>
        /// Set by UI-thread callbacks that catch an exception, and rethrown by Execute.
        /// </summary>
        protected Exception ex;
        
        protected abstract MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext);
        protected abstract void ValidateExpr();

        /// <summary>
        /// Unknown names return null. The three Open steps share one class and differ only in the
        /// member type passed in; for example, OpenUnitTestModule gives MemberType.UnitTest.
        /// </summary>
        public static UITestStep CreateStep(MathInfo expr)
        {
            if (expr.NameID == NamesUITest.GetActive)
                return new UITestGetActive(expr);
            if (expr.NameID == NamesUITest.ClearTimers)
                return new UITestClearTimers(expr);
            if (expr.NameID == NamesUITest.Copy)
                return new UITestCopy(expr);
            if (expr.NameID == NamesUITest.GetTimers)
                return new UITestGetTimers(expr);
            if (expr.NameID == NamesUITest.GetHighlight)
                return new UITestGetHighlight(expr);
            if (expr.NameID == NamesUITest.GetHighlightedExpr)
                return new UITestGetHighlightedExpr(expr);
            if (expr.NameID == NamesUITest.TextInput)
                return new UITestTextInput(expr);
            if (expr.NameID == NamesUITest.KeyDown)
                return new UITestKeyDown(expr);
            if (expr.NameID == NamesUITest.MouseClick)
                return new UITestMouseClick(expr);
            if (expr.NameID == NamesUITest.MouseDoubleClick)
                return new UITestMouseDoubleClick(expr);
            if (expr.NameID == NamesUITest.SendCommand)
                return new UITestCommand(expr);
            if (expr.NameID == NamesUITest.OpenDocumentModule)
                return new UITestOpenModule(expr, MemberType.DocumentModule);
            if (expr.NameID == NamesUITest.OpenUnitTestModule)
                return new UITestOpenModule(expr, MemberType.UnitTest);
            if (expr.NameID == NamesUITest.OpenObjectModule)
                return new UITestOpenModule(expr, MemberType.ObjectModule);
            if (expr.NameID == NamesUITest.CloseActive)
                return new UITestCloseActive(expr);
            return null;
        }

        /// <summary>
        /// Timer label made of the prefix UITestStep - followed by the expression's string form.
        /// </summary>
        protected string TimerName => $"UITestStep - {expr}";

        public UITestStep(MathInfo expr)
        {
            this.expr = expr;
            // This call runs after the derived field initializers but before the derived
            // constructor body. Derived constructors can therefore test valid, and fields assigned
            // in ValidateExpr keep their values.
            ValidateExpr();
        }

        public MathInfo Execute(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            // An invalid step returns null without touching the UI.
            if (valid)
            {
                var result = ExecuteValid(dataProvider, uiContext);
                if (ex != null)
                {
                    // Exceptions caught on the UI thread surface here, after Send has returned.
                    throw ex;
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Parameters are numbered from 1. A Minus expression maps to -1 whatever its operand, and
        /// other values are truncated, so 2.9 gives 2.
        /// </summary>
        protected int GetSelected(int paramNum)
        {
            var selectedExpr = expr.Parameter(paramNum);
            return selectedExpr.NameID == NamesMath.Minus ? -1 : (int)GetValue(selectedExpr);
        }

        protected double GetValue(MathInfo posExpr)
        {
            // Anything that is not a numeric literal carrying a value reads as 0.
            if (posExpr.NameID != NamesMath.Num || posExpr.Value == null)
                return 0;
            return posExpr.Value.Value;
        }
    }
}
