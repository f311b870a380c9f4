/*
 * A fixed, shared context menu built once in the static constructor, offering routed commands to
 * add a symbol, line or group, delete and paste; unlike the related menus it has no Update step
 * and never changes.
 */
namespace Zenlavik.WPF
{
    using System.Windows;
    using System.Windows.Controls;

    internal static class RenderingEditorObjectContextMenu
    {
        internal static ContextMenu Menu { get; private set; }
        static RenderingEditorObjectContextMenu()
        {
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new MenuItem { Command = CommandList.AddGroupCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = CommandList.DeleteCommand });
            Menu.Items.Add(new MenuItem { Command = CommandList.PasteCommand });
        }
    }
}
