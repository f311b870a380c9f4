using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Tells the autocomplete popup where to open: the element it is placed on and the rectangle of the
    /// highlighted expression or container within it.
    /// </summary>
    internal interface ILocator
    {
        Rect PlacementRect { get; }
        UIElement PlacementTarget { get; }
    }
}
