/*
 * For each scale link of a symbol object, draws outlined arrowheads at the edges of the target
 * object's box and joins them with lines. Horizontal scaling puts a left/right pair along the top
 * and bottom edges. Vertical scaling puts an up/down pair along the left and right edges.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
	public class ScalingAdorner:MathAdornerBase
	{
		/// <summary>
		/// RenderScaleArrows sets this before any drawing and DrawLines reads it, so each arrow
		/// uses the pen of the object being marked.
		/// </summary>
		Pen drawingPen;
		readonly double penThickness;
		readonly MathObj expr;

		/// <summary>
		/// ScalingAdorner Constructor
		/// </summary>
		/// <param name="displayObj">object the adorner connecter belongs to</param>
		/// <param name="scale">Root object's scale (used for max offset calculation)</param>
		/// <param name="expr">expression the MathObj belongs to</param>
		public ScalingAdorner(MathDispObj displayObj, double scale, MathObj expr):base(displayObj,scale)
		{
            this.expr = expr;
			penThickness = 1/scale;
		}

		public override IMathAdorner CloneMe()
		{
			return new ScalingAdorner(displayObj, scale, expr);
		}

		public override void  Render(DrawingContext dc)
		{
            // displayObj must be a SymObj, because the cast throws InvalidCastException otherwise.
            foreach (SymScaleObj sso in ((SymObj)displayObj).ScalesTo)
            {
                MathDispObj obj = sso.ScaleObj;
                RenderScaleArrows(dc, obj, sso.Dir);
            }
        }

		private void RenderScaleArrows(DrawingContext dc, MathDispObj scaleObj, HorVerType dir)
		{
			Point scaleXY = new Point();
			// This is the scaled object's location within the expression's group, which is where
			// the arrows are placed.
			expr.Group.GetLocation(scaleObj, ref scaleXY);

			drawingPen = ResourceManager.GetPen(scaleObj.GetColor(ColorLocation.CurrentText), penThickness);

			// Any direction other than Horizontal or Vertical draws nothing.
			if(dir==HorVerType.Horizontal)
			{
				Point p1;
				Point p2;
				PaintArrow(dc, scaleXY.X,  scaleXY.Y, 
					ArrowDir.ar_Left,  scaleObj.Scale, out p1);
				PaintArrow(dc, scaleXY.X+scaleObj.XSize, scaleXY.Y, 
					ArrowDir.ar_Right, scaleObj.Scale, out p2);
				// The line joins the two arrow bases, not the tips, so it stops where each
				// arrowhead begins.
				dc.DrawLine(drawingPen, p1, p2);
		
				PaintArrow(dc, scaleXY.X,  scaleXY.Y+scaleObj.YSize, 
					ArrowDir.ar_Left,  scaleObj.Scale, out p1);
				PaintArrow(dc, scaleXY.X+scaleObj.XSize, scaleXY.Y+scaleObj.YSize, 
					ArrowDir.ar_Right, scaleObj.Scale, out p2);
				dc.DrawLine(drawingPen, p1, p2);
			}
			else if(dir==HorVerType.Vertical)
			{
				Point p1;
				Point p2;
				PaintArrow(dc, scaleXY.X, scaleXY.Y, 
					ArrowDir.ar_Up,  scaleObj.Scale, out p1);
				PaintArrow(dc, scaleXY.X, scaleXY.Y+scaleObj.YSize,
					ArrowDir.ar_Dn,  scaleObj.Scale, out p2);
				dc.DrawLine(drawingPen, p1, p2);
		
				PaintArrow(dc, scaleXY.X+scaleObj.XSize, scaleXY.Y, 
					ArrowDir.ar_Up, scaleObj.Scale, out p1);
				PaintArrow(dc, scaleXY.X+scaleObj.XSize, scaleXY.Y+scaleObj.YSize, 
					ArrowDir.ar_Dn, scaleObj.Scale, out p2);
				dc.DrawLine(drawingPen, p1, p2);
			}
		}

		/// <summary>
		/// Draws a triangle whose tip is at (x, y), with its base lying length away against the
		/// arrow's direction and width to either side. Both sizes are rounded to whole units, so
		/// scale 2.4 gives width 2 and length 7. A scale of 0.5 or less gives width 0 and a flat
		/// triangle.
		/// </summary>
		private void PaintArrow(DrawingContext dc, double x, double y, 
					ArrowDir arrowDir, double scale, out Point basePoint)
		{
			Point[] points = new Point[3];

			points[0].X = x;
			points[0].Y = y;

			int width  = (int)Math.Round(1*scale); 
			int length = (int)Math.Round(3*scale);  

			switch(arrowDir)
			{
				case ArrowDir.ar_Up:
					points[1].X = x-width;
					points[1].Y = y+length;
					points[2].X = x+width;
					points[2].Y = y+length;
					break;

				case ArrowDir.ar_Dn:
					points[1].X = x-width;
					points[1].Y = y-length;
					points[2].X = x+width;
					points[2].Y = y-length;
					break;

				case ArrowDir.ar_Left:
					points[1].X = x+length;
					points[1].Y = y+width;
					points[2].X = x+length;
					points[2].Y = y-width;
					break;

				case ArrowDir.ar_Right:
					points[1].X = x-length;
					points[1].Y = y+width;
					points[2].X = x-length;
					points[2].Y = y-width;
					break;
			}

			DrawLines(dc, points);

			// This is the midpoint of the base, so a left arrow at (0,0) with width 2 and length 7
			// gives (7,0).
			basePoint = new Point((points[1].X + points[2].X)/2, (points[1].Y + points[2].Y)/2);
		}

		/// <summary>
		/// Draws the polyline through the points and closes it back to the first point.
		/// </summary>
		private void DrawLines(DrawingContext dc, Point[] points)
		{
			Point p1 = points[0];
			
			for(int i=1; i<points.Length; i++)
			{
				dc.DrawLine(drawingPen, p1, points[i]);
				p1 = points[i];
			}

			dc.DrawLine(drawingPen, p1, points[0]);
		}
	}
}
