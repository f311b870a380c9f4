/*
 * Draws a black line from the drag start position to an end point that Update moves to the cursor
 * on each drag event.
 */
using System.Windows.Media;
using System.Windows;

namespace Pelvetro.WPF
{
	public class LineDragConnectAdorner : DragDropAdornerBase
	{
		// lines etc
		private static Pen linePen = new Pen(Brushes.Black, 1);
		protected Point endPoint;

		public virtual double PenThickness {
			get { return linePen.Thickness; }
			// The pen is static, so setting thickness on any instance changes the line for every
			// instance.
			set { linePen = new Pen(Brushes.Black, value); }
		}



		// constructors
		public LineDragConnectAdorner(UIElement element, Point position, Point endPoint) : base(element, position)
		{
			this.endPoint = endPoint;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			// The line is skipped while enabled is false, but base rendering still runs.
			if (enabled) {
				drawingContext.DrawLine(linePen, startPosition, endPoint);
			}
		}

		public override void Update(object sender, DragEventArgs e)
		{
			// The cursor point is taken relative to the adorned element and stored before the base
			// update runs.
			endPoint = e.GetPosition(AdornedElement);
			base.Update(sender, e);
		}

	}
}
