/*
 * Simulates pressing a key, optionally with one modifier, in the focused editable content. The
 * constructor parses the key and modifier from the arguments. ExecuteValid wraps them in a gesture
 * and runs ExecuteKeyDown synchronously on the UI thread. That callback offers the gesture to
 * PreviewKeyDown first and, if it is still unhandled, to KeyDown. The step returns its expression
 * only when one of them handled the key, and null otherwise.
 */
using System;
using System.Threading;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class UITestKeyDown : UITestKeyBase
    {
        protected Key key;
        protected ModifierKeys modifiers = ModifierKeys.None;

        /// <summary>
        /// Written on the UI thread and read after Send returns; it stays null when the key was not
        /// handled.
        /// </summary>
        protected MathInfo result = null;

        public UITestKeyDown(MathInfo expr) : base(expr)
        {
            // Arguments are read only after the base constructor's ValidateExpr accepted one or
            // two of them. The modifiers initializer has already run by then, so a single argument
            // keeps None.
            if (valid)
            {
                if (expr.ParameterCount == 1)
                {
                    key = GetKey(expr.Parameter(1));
                }
                else if (expr.ParameterCount == 2)
                {
                    key = GetKey(expr.Parameter(1));
                    modifiers = GetModifierKey(expr.Parameter(2));
                }                
            }      
        }

        protected override void ValidateExpr()
        {
            valid = expr.ParameterCount == 1 || expr.ParameterCount == 2;
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            var gesture = new PelvetroKeyGesture(key, modifiers);
            var processGesture = new ProcessKeyGesture(gesture);

            uiContext.Send(ExecuteKeyDown, processGesture);
            return result;
        }

        protected void ExecuteKeyDown(object state)
        {
            var uiTimer = SymTimer.Start(TimerName);
            try
            {
                var gesture = state as ProcessKeyGesture;
                if (gesture != null)
                {
                    var activeContent = UICommon.FocusedContent as EditableContentBase;
                    if (activeContent != null)
                    {
                        activeContent.PreviewKeyDown(gesture);
                        // A gesture handled during preview is not passed on to KeyDown.
                        if (gesture.Handled)
                            result = expr;
                        else
                        {
                            activeContent.KeyDown(gesture);
                            if (gesture.Handled)
                                result = expr;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                // The timer is stopped in finally, so a throwing handler still ends the
                // measurement.
                uiTimer.Stop();
            }
        }
    }
}
