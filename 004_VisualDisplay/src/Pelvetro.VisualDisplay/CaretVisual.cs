/*
 * Draws a blinking caret as one line. A single static DispatcherTimer, started when the type is
 * first used, ticks every 500 ms for every caret. Each instance subscribes in its constructor,
 * flips its own visible flag on each tick and redraws while its caret object reports Showing.
 * Shutdown unsubscribes, because otherwise the static timer keeps calling the instance.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Pelvetro.VisualDisplay
{
    public class CaretVisual : SymVisualBase
    {
        public static DispatcherTimer CaretTimer;
        private bool visible;

        static CaretVisual()
        {
            CaretTimer = new DispatcherTimer();
            CaretTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            CaretTimer.Start();
        }

        private bool Showing => Enabled && visible;

        private bool Enabled
        {
            get
            {
                if (displayObject is CaretDisplayObj caret)
                {
                    return caret.Showing;
                }
                return false;
            }
        }

        public CaretVisual(CaretDisplayObj caret) : base(caret)
        {
            CaretTimer.Tick += Timer_Elapsed;
        }

        public void Reset(bool newVisible)
        {
            // Stopping and starting restarts the shared interval, so the next toggle of every
            // caret comes a full 500 ms after this reset.
            CaretTimer.Stop();
            CaretTimer.Start();
            visible = newVisible;
            Render();
        }

        protected override void Render()
        {
            if (displayObject is CaretDisplayObj caret)
            {
                using DrawingContext dc = RenderOpen();
                double xOffset = caret.GetCornerX(DispBoxCorner.TL);
                double yOffset = caret.GetCornerY(DispBoxCorner.TL);
                translate.X = xOffset;
                translate.Y = yOffset;
                // The endpoints are made relative to the top-left corner, and the translate
                // transform moves them back to their absolute position.
                Point start = new Point(caret.StartPoint.X - xOffset, caret.StartPoint.Y - yOffset);
                Point end = new Point(caret.EndPoint.X - xOffset, caret.EndPoint.Y - yOffset);
                // A hidden caret still draws its line, in transparent color, and that replaces the
                // visible line drawn before.
                Pen caretPen = Showing ? ResourceManager.GetPen(caret.ForegroundColor, caret.Width, null) : ResourceManager.GetPen(Colors.Transparent, caret.Width, null);
                dc.DrawLine(caretPen, start, end);
            }
        }

        void Timer_Elapsed(object sender, EventArgs e)
        {
            visible = !visible;
            if (Enabled)
            {
                Render();
            }
        }

        public void Shutdown()
        {
            CaretTimer.Tick -= Timer_Elapsed;
        }
    }
}
