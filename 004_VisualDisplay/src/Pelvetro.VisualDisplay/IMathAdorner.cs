using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// This interface is used to mark an adorner class as a math adorner.
  /// </summary>
  public interface IMathAdorner
  {
    /// <summary>
    /// Z-Order used to sort the list of adorners since the adorner framework does not support sorting adorners.
    /// </summary>
    int ZOrder { get; }

    /// <summary>
    /// Scale of adorner
    /// </summary>
    double Scale { get; set; }

    /// <summary>
    /// The adorner which draws the item
    /// </summary>
    Adorner AdornerElement { get; }

    /// <summary>
    /// This is used by the HighlightVisual class to draw onto the DrawingContext. Connection points use this to draw a transparent grip and a frame around it.
    /// </summary>
    /// <param name="drawingContext"></param>
    void Render(DrawingContext drawingContext);

    /// <summary>
    /// Generates wpf adorner element
    /// </summary>
    /// <param name="adornedElement"></param>
    /// <returns></returns>
    Adorner GenerateAdornerElement(UIElement adornedElement);

    /// <summary>
    /// Tells adorner element to redraw
    /// </summary>
    void InvalidateVisual();

    /// <summary>
    /// Makes a copy of this object.
    /// </summary>
    /// <returns></returns>
    IMathAdorner CloneMe();
  }

}
