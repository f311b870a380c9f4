using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Text settings object
  /// </summary>
  public interface ITextSettings
  {
    /// <summary>
    /// Font family
    /// </summary>
    FontFamily Font { get; }

    /// <summary>
    /// Font weight
    /// </summary>
    FontWeight Weight { get; }

    /// <summary>
    /// Font style
    /// </summary>
    FontStyle TextStyle { get; }

    /// <summary>
    /// Font size
    /// </summary>
    double PointSize { get; }

    /// <summary>
    /// Color of text
    /// </summary>
    Color ForegroundColor { get; }

    /// <summary>
    /// Color drawn behind the text, paired with ForegroundColor.
    /// </summary>
    Color BackgroundColor { get; }

    /// <summary>
    /// Maximum width of lines of text, an integer like ITextSource.MaxWidth.
    /// </summary>
    int MaxWidth { get; }
  }
}
