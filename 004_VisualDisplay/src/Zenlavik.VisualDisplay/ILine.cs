/*
 * Read-only line style: scale, foreground color, line type and width.
 */
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
    public interface ILine
    {
        double Scale { get; }
        Color ForegroundColor { get; }
        LineTypes LineType { get; }
        double Width { get; }
    }
}
