/*
 * Draws a straight black line from the drag start to the current pointer position while a drag is
 * in progress.
 */
using System.Windows;
using System.Windows.Media;
using Zenlavik.Core;

namespace Zenlavik.WPF
{
    public class LineDragConnectAdorner : DragDropAdornerBase
    {
        /// <summary>
        /// Static, so every instance shares one pen: setting PenThickness on any adorner replaces
        /// the pen that all of them draw with.
        /// </summary>
        static private Pen linePen = new Pen(Brushes.Black, 1.0);
        protected Point endPoint;

        public virtual double PenThickness
        {
            get => linePen.Thickness;
            set { linePen = new Pen(Brushes.Black, value); }
        }

        public LineDragConnectAdorner(UIElement element, Point position, Point endPoint)
            : base(element, position)
        {
            this.endPoint = endPoint;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (enabled)
            {
                drawingContext.DrawLine(linePen, startPosition, endPoint);
            }
        }

        public override void Update(object sender, DragEventArgs e)
        {
            // The end point is taken relative to the adorned element before the base update runs.
            endPoint = e.GetPosition(AdornedElement);
            base.Update(sender, e);
        }
    }
}
