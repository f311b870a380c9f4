/*
 * Defines the two routed commands whose display text is Select, for choosing the document location
 * and the export location.
 */
using System.Windows.Input;
using System.Windows;

namespace Zenlavik.WPF
{
    public static class OptionsCommandList
    {
        public static RoutedUICommand SelectDocumentLocation { get; } = new RoutedUICommand("Select", nameof(SelectDocumentLocation), typeof(OptionsCommandList));
        public static RoutedUICommand SelectExportLocation { get; } = new RoutedUICommand("Select", nameof(SelectExportLocation), typeof(OptionsCommandList));
    }

}
