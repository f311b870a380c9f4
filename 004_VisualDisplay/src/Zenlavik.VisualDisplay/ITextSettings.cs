/*
 * Read-only text styling: font family, style, weight, point size, foreground and background
 * colors, and maximum width.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenlavik.VisualDisplay
{
    public interface ITextSettings
    {
        FontFamily Font { get; }
        FontStyle  TextStyle { get; }
        FontWeight Weight { get; }
        double     PointSize { get; }
        Color      ForegroundColor { get; }
        Color      BackgroundColor { get; }
        int        MaxWidth { get; }
    }
}
