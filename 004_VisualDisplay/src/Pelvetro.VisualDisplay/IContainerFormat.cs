using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Interface used for container formats.
  /// </summary>
  public interface IContainerFormat
  {
    /// <summary>
    /// The parent container formatting object.  This is the container that holds this container format.
    /// </summary>
    ContainerFormatting ParentObj { get; set; }

    /// <summary>
    /// Expression that gets formatted.
    /// </summary>
    SymExpression DisplayExpression { get; }

    /// <summary>
    /// Expression which changes the container format.
    /// </summary>
    MathOnlyObj GetProcessExpr();

    /// <summary>
    /// Returns flag that indicates if size has changed since the last calculation call.
    /// </summary>
    bool SizeChanged { get; }
    /// <summary>
    /// Reorganizes internal display and relocates it at position x and y.
    /// </summary>
    void LocateAt(double x, double y, DispBoxCorner corner);
    /// <summary>
    /// Calculates size of display.
    /// </summary>
    void CalculateSize();
    /// <summary>
    /// Returns the margin object
    /// </summary>
    SymMargin GetPadding();

    void FromXml(XElement xml);

    XElement ToXml();
  }
}
