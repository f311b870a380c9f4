using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// Draws a dashed frame around the display object and a line through its center-left and
	/// center-right corners, extended past the frame on both sides.
	/// </summary>
	public class CenterlineAdorner:MathAdornerBase
	{
		/// <summary>
		/// Distance, in the object's own units, that the centerline reaches past the frame on each
		/// side.
		/// </summary>
		public const int CLExtend = 30;
		readonly double penThickness;
		readonly MathObj expr;

		/// <summary>
		/// CenterlineAdorner Constructor
		/// </summary>
		/// <param name="displayObj">object the adorner connector belongs to</param>
		/// <param name="scale">root objects scale (used for max offset calculation)</param>
		/// <param name="expr">expression the MathObj belongs to</param>
		public CenterlineAdorner(MathDispObj displayObj, double scale, MathObj expr):base(displayObj,scale)
		{
            this.expr = expr;
			// Dividing by the root scale keeps the stroke about one unit wide once that scale is
			// applied. For example, a scale of 4 gives 0.25.
			penThickness = 1/scale;
		}

		/// <summary>
		/// Render the centerline using draw context
		/// </summary>
		/// <param name="dc">drawing context</param>
		public override void Render(DrawingContext dc)
		{
			// When there is no display object, nothing is drawn.
			if(displayObj!=null)
			{
				Point parentXY  = new Point();
				expr.Group.GetLocation(displayObj, ref parentXY);

				Pen drawingPen = ResourceManager.GetPen(displayObj.GetColor(ColorLocation.CenterLine), penThickness);
				drawingPen.DashStyle = System.Windows.Media.DashStyles.Dash;

				Rect boxRect = new Rect(parentXY.X,parentXY.Y, displayObj.XSize, displayObj.YSize);

				dc.DrawRectangle(null, drawingPen, boxRect);

				// Corner values are offsets from the object's own origin. Subtracting TL gives an
				// offset from the top-left of the frame, which is then added to the group
				// location.
				double startX = parentXY.X+displayObj.GetCornerX(DispBoxCorner.CL)-displayObj.GetCornerX(DispBoxCorner.TL)-CLExtend;
				double startY = parentXY.Y+displayObj.GetCornerY(DispBoxCorner.CL)-displayObj.GetCornerY(DispBoxCorner.TL);
				double endX = parentXY.X+displayObj.GetCornerX(DispBoxCorner.CR)-displayObj.GetCornerX(DispBoxCorner.TL)+CLExtend;
				double endY = parentXY.Y+displayObj.GetCornerY(DispBoxCorner.CR)-displayObj.GetCornerY(DispBoxCorner.TL);

				dc.DrawLine(drawingPen, new Point(startX, startY), new Point(endX, endY));
			} 
		}

		public override IMathAdorner CloneMe()
		{
			return new CenterlineAdorner(displayObj, scale, expr);
		}
	}
}
