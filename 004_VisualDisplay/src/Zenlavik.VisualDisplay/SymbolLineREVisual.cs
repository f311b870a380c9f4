/*
 * Draws a SymLineObj. The visual is translated to the line's top-left corner and the endpoints are
 * converted to local coordinates. A background rectangle is painted only when its color differs
 * from the parent's; the line and then the object's adorners are drawn on top.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenlavik.VisualDisplay
{
  public class SymbolLineREVisual : REVisualBase
  {
    public SymbolLineREVisual(SymLineObj line)
      : base(line)
    {
    }

    /// <summary>
    /// Sets up a translation only; unlike the base version, there is no null check and no scale.
    /// </summary>
    protected override void InitializeTransform()
    {
      translate = new TranslateTransform(displayObject.GetCornerX(DispBoxCorner.TL),
        displayObject.GetCornerY(DispBoxCorner.TL));
      Transform = translate;
    }

    protected override void Render()
    {
      SymLineObj lineObj = displayObject as SymLineObj;
      if (lineObj != null)
      {
        using (DrawingContext dc = RenderOpen())
        {
          translate.X = lineObj.GetCornerX(DispBoxCorner.TL);
          translate.Y = lineObj.GetCornerY(DispBoxCorner.TL);
          double offsetX = lineObj.GetCornerX(DispBoxCorner.TL);
          double offsetY = lineObj.GetCornerY(DispBoxCorner.TL);

          RenderLineBackground(dc);
          // For example, corner (5,5) with endpoints (5,8) and (25,8) gives (0,3) and (20,3).
          Point startPt = new Point(lineObj.StartPoint.X - offsetX, lineObj.StartPoint.Y - offsetY);
          Point endPt = new Point(lineObj.EndPoint.X - offsetX, lineObj.EndPoint.Y - offsetY);
          ResourceManager.DrawLine(dc, startPt, endPt, lineObj);

          foreach (IMathAdorner adorner in displayObject.Adorners)
          {
            adorner.Render(dc);
          }
        }
      }
    }

    private void RenderLineBackground(DrawingContext dc)
    {
      Color parentColor = Colors.Transparent;
      // Without an REVisualBase parent the parent color is Transparent, so any other background
      // color is painted.
      REVisualBase parent = Parent as REVisualBase;

      if (parent != null)
      {
        parentColor = parent.DisplayObject.GetColor(ColorLocation.CurrentBackground);
      }

      if (parentColor != displayObject.GetColor(ColorLocation.CurrentBackground))
      {
        double relx = displayObject.Scale;
        double rely = displayObject.Scale;
        Brush useBrush = ResourceManager.GetBrush(displayObject.GetColor(ColorLocation.CurrentBackground));
        dc.DrawRectangle(useBrush, null,
          new Rect(0.0, 0.0, displayObject.XSize / relx, displayObject.YSize / rely));
        drawRectCount++;
      }
    }

  }
}
