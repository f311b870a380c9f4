/*
 * Simulates a double click by sending two down/up pairs, the second pair carrying ClickCount 2.
 * Target and position selection are inherited from UITestMouseClick.
 */
using System;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class UITestMouseDoubleClick : UITestMouseClick
    {
        public UITestMouseDoubleClick(MathInfo expr)
            : base(expr)
        {
        }

        protected override void ExecuteMouseClick(object state)
        {
            var uiTimer = SymTimer.Start(TimerName);
            try
            {
                var content = state as ContentBase;
                if (content != null)
                {
                    // According to the docs, DoubleClick never gets passed to the Document, only the single clicks.
                    // Passing it to the actual content won't match UITester.
                    var docModule = content.ParentContent as DocumentModuleContent;
                    // When the content sits inside a document module, the module becomes the click
                    // target.
                    if (docModule != null)
                        content = docModule;
                    
                    var mouseDown = new ContentClickInfo(content, clickPos, ClickDirection.Down);
                    content.ProcessMouseClick(mouseDown);

                    var mouseUp = new ContentClickInfo(content, clickPos, ClickDirection.Up);
                    content.ProcessMouseClick(mouseUp);

                    // The first pair leaves ClickCount unset and this second pair sets it to 2, so
                    // the content receives a plain click before the double click.
                    var mouseDown2 = new ContentClickInfo(content, clickPos, ClickDirection.Down);
                    mouseDown2.ClickCount = 2;
                    content.ProcessMouseClick(mouseDown2);

                    var mouseUp2 = new ContentClickInfo(content, clickPos, ClickDirection.Up);
                    mouseUp2.ClickCount = 2;
                    content.ProcessMouseClick(mouseUp2);
                }
            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                // Stopped in finally, so a throwing handler still ends the timer.
                uiTimer.Stop();
            }
        }
    }
}
