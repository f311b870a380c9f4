/*
 * Renders a group. It positions and scales the visual from the group's top-left corner and
 * relative scale, paints the background and adorners, and then re-renders the child visuals.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
  public class GroupREVisual : REVisualBase
  {
    readonly MathGroupObj group;
    public GroupREVisual(MathGroupObj group)
      : base(group)
    {
      this.group = group;
    }

    /// <summary>
    /// This runs from the base constructor, before this class's constructor body, so the group
    /// field is still null here and the object is read through displayObject. Anything that is not
    /// a MathGroupObj throws.
    /// </summary>
    protected override void InitializeTransform()
    {
      MathGroupObj groupObj = displayObject as MathGroupObj;

      if (groupObj != null)
      {
        translate = new TranslateTransform(groupObj.GetCornerX(DispBoxCorner.TL),
          groupObj.GetCornerY(DispBoxCorner.TL));

        scale = new ScaleTransform(groupObj.RelativeScale, groupObj.RelativeScale);

        // Scale comes before translate, so the offset is not scaled. With scale 0.5 and corner
        // (40,10), the local point (20,0) maps to (10,0) and then to (50,10).
        TransformGroup transGroup = new TransformGroup();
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
      translate.X = group.GetCornerX(DispBoxCorner.TL);
      translate.Y = group.GetCornerY(DispBoxCorner.TL);
      scale.ScaleX = group.RelativeScale;
      scale.ScaleY = group.RelativeScale;

      using (DrawingContext dc = RenderOpen())
      {
        RenderBackground(dc);
      }
      RenderChildren();
    }

  }
}
