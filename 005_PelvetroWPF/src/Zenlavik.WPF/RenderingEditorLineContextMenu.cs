/*
 * Builds one shared context menu with scaling, add-symbol, add-line and delete commands, made once
 * in the static constructor and reused on every opening. Update relabels the scaling item
 * according to whether a scaling node already exists, so it has to run before the menu is shown.
 */
using System.Windows.Controls;

namespace Zenlavik.WPF
{
    internal static class RenderingEditorLineContextMenu
    {
        static readonly MenuItem addEditScalingItem;

        internal static ContextMenu Menu { get; private set; }

        static RenderingEditorLineContextMenu()
        {
            Menu = new ContextMenu();
            addEditScalingItem = new MenuItem { Command = CommandList.AddScalingCommand };
            Menu.Items.Add(addEditScalingItem);
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = CommandList.DeleteCommand });
        }

        public static void Update(bool hasScaleNode)
        {
            if (hasScaleNode)
                addEditScalingItem.Header = "Edit scaling";
            else
                addEditScalingItem.Header = "Add scaling";
        }
    }
}
