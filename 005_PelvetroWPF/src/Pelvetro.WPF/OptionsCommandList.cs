/*
 * Holds the options dialog's two browse commands, both labelled Select and told apart only by
 * instance and name.
 */
using System.Windows.Input;
namespace Pelvetro.WPF
{
    /// <summary>
    /// options dialog commands 
    /// </summary>
    public static class OptionsCommandList
    {
        public static RoutedUICommand SelectDocumentLocation { get; } = new("Select", nameof(SelectDocumentLocation), typeof(OptionsCommandList));
        public static RoutedUICommand SelectExportLocation { get; } = new("Select", nameof(SelectExportLocation), typeof(OptionsCommandList));
    }
}
