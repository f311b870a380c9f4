/*
 * Exposes one static routed UI command, ExportFile, for WPF command bindings.
 */
namespace Zenlavik.WPF
{
    using System.Windows.Input;

    public static class ExportCommandList
    {
        public static RoutedUICommand ExportFile { get; } =
            new RoutedUICommand("Export file", "ExportFile", typeof(ExportCommandList));
    }
}
