/*
 * Simulates typing text into the focused editable content. With one argument, the text comes from
 * that argument's text properties. With two, GetTextFromKey turns a key and modifier into text.
 * ExecuteValid wraps the text in a char gesture and runs ExecuteTextInput synchronously on the UI
 * thread, timing both the step and the content's TextInput call. The step returns its expression
 * only if the gesture was handled.
 */
using System;
using System.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{

    public class UITestTextInput : UITestKeyBase
    {
        protected MathInfo result = null;
        private string inputText = string.Empty;

        public UITestTextInput(MathInfo expr) : base(expr)
        {
            if (valid)
            {
                if (expr.ParameterCount == 1)
                {
                    // One argument: the text is taken from the argument's properties through
                    // MathOnlyObj.
                    GetText(expr.Parameter(1));
                }
                else if (expr.ParameterCount == 2)
                {
                    var key = GetKey(expr.Parameter(1));
                    var modifiers = GetModifierKey(expr.Parameter(2));
                    inputText = GetTextFromKey(key, modifiers);
                    // A chord that yields no text, such as Tab with no modifier, invalidates the
                    // step, so Execute returns null.
                    if (inputText == string.Empty)
                        valid = false;
                }
            }      
        }

        private void GetText(MathInfo textExpr)
        {
            var mathOnlyObj = new MathOnlyObj(textExpr);
            inputText = mathOnlyObj.Properties.GetText();
        }

        protected override void ValidateExpr()
        {
            valid = expr.ParameterCount == 1 || expr.ParameterCount == 2;
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            var gesture = new PelvetroCharGesture(inputText);
            var processGesture = new ProcessCharGesture(gesture);

            uiContext.Send(ExecuteTextInput, processGesture);
            return result;
        }

        private void ExecuteTextInput(object state)
        {
            var uiTimer = SymTimer.Start(TimerName);
            try
            {
                var gesture = state as ProcessCharGesture;
                if (gesture != null)
                {
                    var activeContent = UICommon.FocusedContent as EditableContentBase;
                    if (activeContent != null)
                    {
                        var contentTimer = SymTimer.Start("editableContent - TextInput");
                        activeContent.TextInput(gesture);
                        contentTimer.Stop();

                        // result stays null when the content did not handle the input.
                        if (gesture.Handled)
                            result = expr;
                    }
                }
            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                uiTimer.Stop();
            }
        }
    }
}
