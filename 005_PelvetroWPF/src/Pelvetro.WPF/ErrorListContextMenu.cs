/*
 * Builds one shared context menu in the static constructor, with a Generate Error Details item, a
 * separator and a Copy item, each bound to a routed command.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    class ErrorListContextMenu
    {
        internal static ContextMenu Menu { get; private set; }

        static ErrorListContextMenu()
        {
            Menu = new ContextMenu();
            var menuItem = new MenuItem() { Command = CommandList.GenerateErrorDetailsCommand };
            Menu.Items.Add(menuItem);
            Menu.Items.Add(new Separator());
            menuItem = new MenuItem() { Command = CommandList.CopyCommand };
            Menu.Items.Add(menuItem);
        }
    }
}
