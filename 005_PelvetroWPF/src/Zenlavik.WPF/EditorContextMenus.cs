/*
 * Builds the right-click menus for the rendering editor as shared, static `ContextMenu` instances,
 * one per kind of tree node or canvas area. Each holder class builds its menu once, in its static
 * constructor, by wiring `MenuItem`s to `CommandList` commands, and exposes it through `Menu`. The
 * four scaling-related holders keep their scaling-direction item in a field. Their `Update` method
 * rewrites that item's header and enabled state, and for two of them the add/remove item's header
 * too, just before the menu is used. So callers must call `Update` with the current node's state
 * each time, or the menu shows whatever the last node set.
 */
using System.Windows.Controls;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Menu for a parameter node: copy, add symbol, add line, then delete below a separator.
    /// </summary>
    static class RenderingEditorParameterContextMenu
    {
        internal static ContextMenu Menu { get; private set; }
        /// <summary>
        /// A static constructor runs once, on first use of the class, so every caller shares this
        /// one menu and its items.
        /// </summary>
        static RenderingEditorParameterContextMenu()
        {
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddParamCopyCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.DeleteCommand });
        }
    }

    /// <summary>
    /// Same as the parameter menu without the copy item, for a node that is already a parameter
    /// copy.
    /// </summary>
    static class RenderingEditorParameterCopyContextMenu
    {
        internal static ContextMenu Menu { get; private set; }
        static RenderingEditorParameterCopyContextMenu()
        {
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.DeleteCommand });
        }
    }

    /// <summary>
    /// Menu for a parameter in a scaling context, with two items whose text depends on the node's
    /// state.
    /// </summary>
    static class RenderingEditorScaleParameterContextMenu
    {
        internal static ContextMenu Menu { get; private set; }
        /// <summary>
        /// Both items are kept in fields so `Update` can relabel them after the menu is built.
        /// </summary>
        private static readonly MenuItem scalingDirItem;
        private static readonly MenuItem addRemoveItem;
        /// <summary>
        /// Holds the `addRemove` flag from the most recent `Update` call; true means the item reads
        /// "Add to scaling".
        /// </summary>
        public static bool AddRemove;
        static RenderingEditorScaleParameterContextMenu()
        {
            Menu = new ContextMenu();
            addRemoveItem = new MenuItem() { Command = CommandList.AddParameterToScalingCommand };
            Menu.Items.Add(addRemoveItem);
            scalingDirItem = new MenuItem() { Command = CommandList.SetScalingDirection };
            Menu.Items.Add(scalingDirItem);
        }

        /// <summary>
        /// The direction header names the direction the command would switch to. For example,
        /// `Vertical` gives "Set scaling to horizontal", enabled. Any value other than `Vertical`
        /// or `Horizontal` disables the item and leaves the vertical wording.
        /// </summary>
        public static void Update(bool addRemove, HorVerType direction)
        {
            AddRemove = addRemove;
            addRemoveItem.Header = addRemove ? "Add to scaling" : "Remove from scaling";
            switch (direction)
            {
                case HorVerType.Vertical:
                    scalingDirItem.Header = "Set scaling to horizontal";
                    scalingDirItem.IsEnabled = true;
                    break;
                case HorVerType.Horizontal:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = true;
                    break;
                default:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = false;
                    break;
            }

        }
    }

    /// <summary>
    /// Group menu: it adds a group item to the add items, and places delete and paste after the
    /// separator.
    /// </summary>
    static class RenderingEditorGroupContextMenu
    {
        internal static ContextMenu Menu { get; private set; }
        static RenderingEditorGroupContextMenu()
        {
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddGroupCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.DeleteCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.PasteCommand });
        }
    }

    /// <summary>
    /// Same two-item layout and `Update` rules as `RenderingEditorScaleParameterContextMenu`, kept
    /// as its own menu and state for group nodes.
    /// </summary>
    static class RenderingEditorGroupScalingContextMenu
    {
        internal static ContextMenu Menu { get; private set; }
        private static readonly MenuItem scalingDirItem;
        private static readonly MenuItem addRemoveItem;
        public static bool AddRemove;
        static RenderingEditorGroupScalingContextMenu()
        {
            Menu = new ContextMenu();
            addRemoveItem = new MenuItem() { Command = CommandList.AddParameterToScalingCommand };
            Menu.Items.Add(addRemoveItem);
            scalingDirItem = new MenuItem() { Command = CommandList.SetScalingDirection };
            Menu.Items.Add(scalingDirItem);
        }

        public static void Update(bool addRemove, HorVerType direction)
        {
            AddRemove = addRemove;
            addRemoveItem.Header = addRemove ? "Add to scaling" : "Remove from scaling";
            switch (direction)
            {
                case HorVerType.Vertical:
                    scalingDirItem.Header = "Set scaling to horizontal";
                    scalingDirItem.IsEnabled = true;
                    break;
                case HorVerType.Horizontal:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = true;
                    break;
                default:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = false;
                    break;
            }

        }
    }
    /// <summary>
    /// Canvas menu has only the three add commands; it has no delete or paste, and no state to
    /// update.
    /// </summary>
    static class RenderingEditorCanvasContextMenu
    {
        internal static ContextMenu Menu { get; private set; }
        static RenderingEditorCanvasContextMenu()
        {
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddGroupCommand });
        }
    }

    /// <summary>
    /// The scaling menu has no add/remove item, so its `Update` takes only the direction.
    /// </summary>
    static class RenderingEditorScalingContextMenu
    {
        internal static ContextMenu Menu { get; private set; }
        private static readonly MenuItem scalingDirItem;
        static RenderingEditorScalingContextMenu()
        {
            Menu = new ContextMenu();
            scalingDirItem = new MenuItem() { Command = CommandList.SetScalingDirection };
            Menu.Items.Add(scalingDirItem);
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.DeleteCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.PasteCommand });
        }

        /// <summary>
        /// Same header and enabled rules as the other scaling menus: `Vertical` offers horizontal,
        /// `Horizontal` offers vertical, and anything else disables the item.
        /// </summary>
        internal static void Update(HorVerType direction)
        {
            switch (direction)
            {
                case HorVerType.Vertical:
                    scalingDirItem.Header = "Set scaling to horizontal";
                    scalingDirItem.IsEnabled = true;
                    break;
                case HorVerType.Horizontal:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = true;
                    break;
                default:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = false;
                    break;
            }

        }
    }

    /// <summary>
    /// Separate holder with the same layout and `Update` rules as
    /// `RenderingEditorScalingContextMenu`, so each menu keeps its own item state.
    /// </summary>
    static class RenderingEditorScalesToContextMenu
    {
        internal static ContextMenu Menu { get; private set; }
        private static readonly MenuItem scalingDirItem;
        static RenderingEditorScalesToContextMenu()
        {
            Menu = new ContextMenu();
            scalingDirItem = new MenuItem() { Command = CommandList.SetScalingDirection };
            Menu.Items.Add(scalingDirItem);
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.DeleteCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.PasteCommand });
        }

        internal static void Update(HorVerType direction)
        {
            switch (direction)
            {
                case HorVerType.Vertical:
                    scalingDirItem.Header = "Set scaling to horizontal";
                    scalingDirItem.IsEnabled = true;
                    break;
                case HorVerType.Horizontal:
                    scalingDirItem.Header = "Set scaling to vertical";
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
