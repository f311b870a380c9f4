/*
 * A shared context menu holding a scaling-direction item and an exit-scaling item, built once in
 * the static constructor and adjusted by Update before use.
 */
using System.Windows.Controls;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    internal static class RenderingEditorScalingSymbolContextMenu
    {
        static readonly MenuItem scalingDirItem;

        internal static ContextMenu Menu { get; private set; }

        static RenderingEditorScalingSymbolContextMenu()
        {
            Menu = new ContextMenu();
            scalingDirItem = new MenuItem { Command = CommandList.SetScalingDirection };
            Menu.Items.Add(scalingDirItem);
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = CommandList.ExitScalingCommand });
        }

        /// <summary>
        /// The direction item is labelled with the opposite of the current direction: Horizontal
        /// offers vertical and Vertical offers horizontal, while any other value shows the vertical
        /// label but disables the item. Because the menu is static, the latest call decides what
        /// every opening shows.
        /// </summary>
        public static void Update(HorVerType direction)
        {
            switch (direction)
            {
                case HorVerType.Horizontal:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = true;
                    break;
                case HorVerType.Vertical:
                    scalingDirItem.Header = "Set scaling to horizontal";
                    scalingDirItem.IsEnabled = true;
                    break;
                default:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = false;
                    break;
            }
        }
    }
}
