using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Interface used by lines.
  /// </summary>
  public interface ILine
  {
    /// <summary>
    /// Scale of line. This allows lines which are scaled down if their parent is scaled down.
    /// </summary>
    double Scale { get; }
    /// <summary>
    /// The Color of the line.
    /// </summary>
    Color ForegroundColor { get; }
    /// <summary>
    /// Type of lines, which  include fraction and radical lines.
    /// </summary>
    LineTypes LineType { get; }


    /// <summary>
    /// Width of line in Points
    /// </summary>
    double Width { get; }
  }
}
