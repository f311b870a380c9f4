using System.Windows;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Interface used for parameters. Since parameters are drawn using the highlightvisual these method allow the highlight to graphically identify the item.
  /// </summary>
  public interface IParamDisp
  {
    /// <summary>
    /// Provides a parameter for a given positon rectangle.
    /// </summary>
    /// <param name="startPos"></param>
    /// <param name="endPos"></param>
    /// <returns></returns>
    SymExpression GetParameterAt(Point startPos, Point endPos);
  }
}
