/*
 * Draws the offset connection of a display object. A grip square always marks the object's own
 * offset corner. When the object is offset from another, it also draws a line back to the
 * reference point with a second grip there. Pens and brushes come from the shared ResourceManager
 * caches, with each color looked up by location on the display object.
 */
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
	public class ConnectionAdorner:MathAdornerBase
    {
		private readonly double penThickness;
		private readonly MathObj expr;

		/// <summary>
		/// ConnectionAdorner Constructor 
		/// </summary>
		/// <param name="displayObj">object the adorner connecter belongs to</param>
		/// <param name="scale">Root object's scale (used for max offset calculation)</param>
		/// <param name="expr">expression the MathObj belongs to</param>
		public ConnectionAdorner(MathDispObj displayObj, double scale, MathObj expr):base(displayObj,scale)
		{
            this.expr = expr;
            zOrder = 1;
			// The stroke width is the inverse of the root scale, so a scale of 4 gives a pen 0.25
			// wide.
			penThickness = 1/scale;
		}

		/// <summary>
		/// Render the connection adorner
		/// </summary>
		/// <param name="dc">drawing context</param>
		public override void Render(DrawingContext dc)
		{
			Pen connectPen = ResourceManager.GetPen(displayObj.GetColor(ColorLocation.ConnectFrame), penThickness);
			Pen gripPen    = ResourceManager.GetPen(displayObj.GetColor(ColorLocation.MyConnectGripFrame), 1.5*penThickness);
			Pen refGripPen = ResourceManager.GetPen(displayObj.GetColor(ColorLocation.RefConnectGripFrame), 1.5*penThickness);
			
			// This is half the side of each grip square. Above scale 10 it shrinks in proportion,
			// so scale 20 gives 0.4*10/20 = 0.2 and size*scale stays at 4.
			double size    = 0.4;
			if (scale > 10)
			{
				size = size*10/scale;
			}
			Brush fillBrush = ResourceManager.GetBrush(displayObj.GetColor(ColorLocation.MyOffsetGrip));

			Point myOffset  = new Point(displayObj.GetCornerX(displayObj.MyOffsetCorner), displayObj.GetCornerY(displayObj.MyOffsetCorner));

			if(displayObj.OffsetObj!=null)
			{
				// A reference corner at the centre left or right gets the RefOffsetGrip fill, and
				// any other corner keeps MyOffsetGrip.
				if(displayObj.RefOffsetCorner==DispBoxCorner.CL || displayObj.RefOffsetCorner==DispBoxCorner.CR)
					fillBrush = ResourceManager.GetBrush(displayObj.GetColor(ColorLocation.RefOffsetGrip));

                // The reference point lies XOffset/YOffset back from this object's offset corner,
                // so a corner at (10,5) with offsets (3,-2) gives (7,7).
                Point refOffset = new Point(myOffset.X - displayObj.XOffset, myOffset.Y - displayObj.YOffset);
				dc.DrawLine(connectPen, myOffset, refOffset);
				Rect rRect = new Rect(refOffset.X-size,refOffset.Y-size,2*size,2*size);
				dc.DrawRectangle(fillBrush, refGripPen, rRect);
			}

			// The fill is reset because the reference branch may have switched it; the own grip
			// picks its color from MyOffsetCorner alone.
			fillBrush = ResourceManager.GetBrush(displayObj.GetColor(ColorLocation.MyOffsetGrip));

			if(displayObj.MyOffsetCorner==DispBoxCorner.CL || displayObj.MyOffsetCorner==DispBoxCorner.CR)
				fillBrush = ResourceManager.GetBrush(displayObj.GetColor(ColorLocation.RefOffsetGrip));

			Rect myRect = new Rect(myOffset.X-size,myOffset.Y-size,2*size,2*size);
			dc.DrawRectangle(fillBrush, gripPen, myRect);
		}

		public override IMathAdorner CloneMe()
		{
			return new ConnectionAdorner(displayObj, scale, expr);
		}
	}
}
