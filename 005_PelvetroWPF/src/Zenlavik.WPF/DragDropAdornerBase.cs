using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Zenlavik.WPF
{
    /// <summary>
    /// An adorner drawn over the adorned element while a drag goes on; it places itself in the adorner layer.
    /// </summary>
    public abstract class DragDropAdornerBase : Adorner
    {
        protected Point startPosition;
        protected bool enabled;

        protected DragDropAdornerBase(UIElement element, Point position, bool enabled = true)
            : base(element)
        {
            startPosition = position;
            this.enabled = enabled;
            // The adorner is not hit-test visible, so it never takes mouse or drag input from the
            // element under it.
            IsHitTestVisible = false;
            // With no adorner layer above the element, the adorner is never shown and Remove does
            // nothing.
            AdornerLayer.GetAdornerLayer(element)?.Add(this);
        }

        /// <summary>
        /// Any drag event turns drawing on, even when the adorner was created disabled.
        /// </summary>
        public virtual void Update(object sender, DragEventArgs e)
        {
            enabled = true;
            InvalidateVisual();
        }

        public void Remove()
        {
            AdornerLayer.GetAdornerLayer(AdornedElement)?.Remove(this);
        }
    }

    /// <summary>
    /// Shows the rectangle of a dragged object moved by the distance the mouse has gone from where the drag started.
    /// </summary>
    public class RectangleDragAdorner : DragDropAdornerBase
    {
        private readonly Rect rect;
        private Point currentPosition;

        public double PenThickness { get; set; } = 1.0;

        public Point CurrentPosition
        {
            get => currentPosition;
            set
            {
                currentPosition = value;
                enabled = true;
                InvalidateVisual();
            }
        }

        public RectangleDragAdorner(UIElement element, Point position, Rect rect, bool enabled)
            : base(element, position, enabled)
        {
            this.rect = rect;
            currentPosition = position;
        }

        /// <summary>
        /// The mouse position kept within the adorned element.
        /// </summary>
        public Point GetCurrentPoint(Point position)
        {
            // Example: on a 100 by 50 element, (120, -5) becomes (100, 0).
            Size size = AdornedElement.RenderSize;
            return new Point(System.Math.Max(0, System.Math.Min(position.X, size.Width)),
                System.Math.Max(0, System.Math.Min(position.Y, size.Height)));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (enabled)
            {
                Rect moved = rect;
                // Example: a drag from (10, 10) to (25, 5) draws the rectangle offset by (15, -5).
                moved.Offset(currentPosition - startPosition);
                drawingContext.DrawRectangle(null, new Pen(Brushes.Black, PenThickness) { DashStyle = DashStyles.Dash }, moved);
            }
        }
    }
}
