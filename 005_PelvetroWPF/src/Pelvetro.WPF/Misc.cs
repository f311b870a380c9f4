/*
 * Auto-scrolls a ScrollViewer while the mouse is dragged outside it. Assigning a non-null viewer
 * starts one static 15 ms DispatcherTimer, and assigning null stops it. Each tick finds where the
 * mouse is relative to the viewer's screen bounds and picks one direction, from the axis on which
 * the pointer is furthest outside. It then moves that offset by a fixed step. All state is static,
 * so one viewer is served at a time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Pelvetro.WPF
{
    public static class ScrollContentDuringDrag
    {
        /// <summary>
        /// Step per tick; at a 15 ms interval this is about 667 units per second.
        /// </summary>
        private const int scrollAmount = 10;

        private static readonly DispatcherTimer timer = new DispatcherTimer();

        static ScrollContentDuringDrag()
        {
            timer.Tick += Timer_Tick;
            timer.Interval = System.TimeSpan.FromMilliseconds(15);
        }

        private static void Timer_Tick(object sender, System.EventArgs e)
        {
            // Returns None while the pointer is inside the viewer, so ticks then do nothing.
            switch (GetScrollDirection())
            {
                case ScrollDirection.Left:
                    if (ScrollViewer.HorizontalOffset > 0)
                    {
                        ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset - scrollAmount);
                    }
                    break;
                case ScrollDirection.Right:
                    // Scrolls right while the offset is at most ScrollableWidth; the Down case
                    // uses ScrollableHeight in the same way.
                    if (ScrollViewer.HorizontalOffset <= ScrollViewer.ScrollableWidth)
                    {
                        ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + scrollAmount);
                    }
                    break;
                case ScrollDirection.Up:
                    if (ScrollViewer.VerticalOffset > 0)
                    {
                        ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset - scrollAmount);
                    }
                    break;
                case ScrollDirection.Down:
                    if (ScrollViewer.VerticalOffset <= ScrollViewer.ScrollableHeight)
                    {
                        ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + scrollAmount);
                    }
                    break;
                default:
                    break;
            }
        }

        private static ScrollViewer scrollViewer;
        public static ScrollViewer ScrollViewer
        {
            get { return scrollViewer; }
            set
            {
                scrollViewer = value;
                // when the ScrollViewer is null stop the timer
                if (scrollViewer is not null)
                    timer.Start();
                else
                    timer.Stop();
            }
        }

        private static ScrollDirection GetScrollDirection()
        {
            // Viewer's top-left in screen coordinates, subtracted from the mouse position so that
            // (0,0) is the viewer's corner.
            Point pointToWindow = ScrollViewer.PointToScreen(new Point(0, 0));
            Point myPosition = new Point(GlobalMouseMove.MousePosition.X - pointToWindow.X, GlobalMouseMove.MousePosition.Y - pointToWindow.Y);
            // Signed distance outside the viewer: negative above the top edge, positive below the
            // bottom edge, zero within the height.
            int verticalPos = 0; // 0 means its inside.
            if (myPosition.Y < 0) // mouse is out and above of the control
                verticalPos = (int)myPosition.Y;
            else if (myPosition.Y > ScrollViewer.ActualHeight) // mouse out and below of the control
                verticalPos = (int)(myPosition.Y - ScrollViewer.ActualHeight);

            int horizontalPos = 0; // 0 means its inside
            if (myPosition.X < 0) // mouse is out and left of the control
                horizontalPos = (int)myPosition.X;
            else if (myPosition.X > ScrollViewer.ActualWidth) // mouse is out and right of the control
                horizontalPos = (int)(myPosition.X - ScrollViewer.ActualWidth);

            bool isPositionHorizontal = false;

            // Strictly greater, so ties go to the vertical axis. For example, a pointer 30 left
            // and 5 below gives horizontal -30 against vertical 5, so the direction is Left.
            if (System.Math.Abs(horizontalPos) > System.Math.Abs(verticalPos))
                isPositionHorizontal = true;


            ScrollDirection scrollDirection = ScrollDirection.None;
            if (isPositionHorizontal)
            {
                if (horizontalPos < 0)
                    scrollDirection = ScrollDirection.Left;
                else if (horizontalPos > 0)
                    scrollDirection = ScrollDirection.Right;
                else
                    scrollDirection = ScrollDirection.None;
            }
            else
            {
                // Reached for ties as well; both distances zero leaves None.
                if (verticalPos < 0)
                    scrollDirection = ScrollDirection.Up;
                else if (verticalPos > 0)
                    scrollDirection = ScrollDirection.Down;
            }

            return scrollDirection;
        }
    }
}
