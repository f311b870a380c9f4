/*
 * Visual for a SymStrObj. Its transform scales by the stretch factors times the object's scale and
 * then moves the visual to the object's top-left corner. Render takes a fresh formatter, draws the
 * text at the local origin and adds the adorners.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Zenlavik.VisualDisplay
{
  public class SymbolStringREVisual : REVisualBase
  {
    public SymbolStringREVisual(SymStrObj symbol)
      : base(symbol)
    {
    }

    protected override void InitializeTransform()
    {
      SymStrObj strObj = displayObject as SymStrObj;

      if (strObj != null)
      {
        // For example, Scale 2 with XScale 1.5 and YScale 1 gives a scale of 3 by 2.
        double sx = strObj.XScale * strObj.Scale;
        double sy = strObj.YScale * strObj.Scale;

        TransformGroup transGroup = new TransformGroup();
        translate = new TranslateTransform(strObj.GetCornerX(DispBoxCorner.TL),
          strObj.GetCornerY(DispBoxCorner.TL));
        scale = new ScaleTransform(sx, sy);
        // Scale comes first, so the corner offset is not scaled.
        transGroup.Children.Add(scale);
        transGroup.Children.Add(translate);
        Transform = transGroup;
      }
      else
      {
        throw new Exception("Invalid display object");
      }
    }

    protected override void Render()
    {
      SymStrObj strObj = displayObject as SymStrObj;

      if (strObj != null)
      {
        translate.X = strObj.GetCornerX(DispBoxCorner.TL);
        translate.Y = strObj.GetCornerY(DispBoxCorner.TL);
        // The scale is recomputed on every render, because CalculateSize can change XScale and
        // YScale after construction.
        scale.ScaleX = strObj.XScale * strObj.Scale;
        scale.ScaleY = strObj.YScale * strObj.Scale;

        using (DrawingContext dc = RenderOpen())
        {
          // Takes the formatter from the cache again each time before drawing.
          strObj.UpdateFormatterRE();
          strObj.Draw(dc, new Point(0.0, 0.0));
          drawSymbolCount++;

          foreach (IMathAdorner adorner in displayObject.Adorners)
          {
            adorner.Render(dc);
          }
        }
      }
      else
      {
        throw new Exception("Invalid display object");
      }
    }
  }
}
