/*
 * Visual for editable text. It is positioned at the object's top-left corner with a scale
 * transform, and Render lets the text object draw itself at the local origin, counts the draw and
 * adds the adorners.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
  public class TextREVisual : REVisualBase
  {
    public TextREVisual(EditableTextDispBase textObj) : base(textObj)
    {
    }

    protected override void InitializeTransform()
    {
      EditableTextDispBase textObj = displayObject as EditableTextDispBase;

      if (textObj != null)
      {
        translate = new TranslateTransform(textObj.GetCornerX(DispBoxCorner.TL),
          textObj.GetCornerY(DispBoxCorner.TL));

        // Starts from RelativeScale; each Render then replaces both axes with Scale.
        scale = new ScaleTransform(textObj.RelativeScale, textObj.RelativeScale);

        TransformGroup transGroup = new TransformGroup();
        // Scale comes first, so the offset stays in parent units.
        transGroup.Children.Add(scale);
        transGroup.Children.Add(translate);
        Transform = transGroup;
      }
      else
      {
        throw new Exception("Invalid displayObject");
      }
    }

    protected override void Render()
    {
      EditableTextDispBase textObj = displayObject as EditableTextDispBase;

      if (textObj != null)
      {
        translate.X = textObj.GetCornerX(DispBoxCorner.TL);
        translate.Y = textObj.GetCornerY(DispBoxCorner.TL);
        scale.ScaleX = textObj.Scale;
        scale.ScaleY = textObj.Scale;

        using (DrawingContext dc = RenderOpen())
        {
          // Draws in local coordinates, because the transform already places and scales the text.
          textObj.Draw(dc, new Point(0.0, 0.0));
          drawTextCount++;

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
