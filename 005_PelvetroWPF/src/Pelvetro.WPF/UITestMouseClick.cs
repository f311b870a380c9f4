/*
 * Simulates a single mouse click at a given position on the focused content. When a unit test
 * module has focus, the click goes to one item's expression instead. The constructor reads the
 * position and, with four arguments, an item index and a modifier. ExecuteValid picks the target
 * and runs ExecuteMouseClick synchronously on the UI thread, which sends a down event followed by
 * an up event. UITestMouseDoubleClick overrides ExecuteMouseClick to send a different event
 * sequence.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using Point = System.Windows.Point;

namespace Pelvetro.WPF
{
    public class UITestMouseClick : UITestStep
    {
        /// <summary>
        /// With only two arguments this stays 0, so a focused unit test module still routes the
        /// click to its first item.
        /// </summary>
        protected readonly int selectedIndex;
        protected ModifierKeys modifiers = ModifierKeys.None;
        protected Point clickPos;

        public UITestMouseClick(MathInfo expr) : base(expr)
        {
            if (valid)
            {
                // Non-numeric arguments read as 0. For example, MouseClick(12, 30, 1, Shift)
                // clicks at (12, 30) on item 1 with Shift held.
                var xRatio = GetValue(expr.Parameter(1));
                var yRatio = GetValue(expr.Parameter(2));
                clickPos = new Point(xRatio, yRatio);
                if (expr.ParameterCount == 4)
                {
                    selectedIndex = GetSelected(3);
                    modifiers = UITestKeyBase.GetModifierKey(expr.Parameter(4));
                }
            }
        }

        protected override void ValidateExpr()
        {
            if (expr.ParameterCount == 2 || expr.ParameterCount == 4)
            {
                valid = true;
            }
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            var activeContent = UICommon.FocusedContent;

            var unitTestContent = activeContent as UnitTestContent;
            // An index of -1, or one beyond the item count, keeps the focused content as the
            // target.
            if (unitTestContent != null && selectedIndex >= 0 && selectedIndex < unitTestContent.Items.Count)
            {
                var item = unitTestContent.Items[selectedIndex].Content as UnitTestItemContent;
                if (item != null)
                {
                    activeContent = item.Expression;
                }
            }

            if (activeContent != null)
            {
                uiContext.Send(ExecuteMouseClick, activeContent);
                // Returns expr once the events have been dispatched, whether or not the content
                // reacted to them.
                return expr;
            }
            
            // Without focused content nothing is dispatched and the step yields null.
            return null;
        }

        protected virtual void ExecuteMouseClick(object state)
        {
            var uiTimer = SymTimer.Start(TimerName);
            try
            {
                var content = state as ContentBase;
                if (content != null)
                {
                    var mouseDown = new ContentClickInfo(content, clickPos, ClickDirection.Down);
                    mouseDown.Modifiers = modifiers;
                    content.ProcessMouseClick(mouseDown);

                    var mouseUp = new ContentClickInfo(content, clickPos, ClickDirection.Up);
                    mouseUp.Modifiers = modifiers;
                    content.ProcessMouseClick(mouseUp);                        
                }
            }
            catch(Exception e)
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
