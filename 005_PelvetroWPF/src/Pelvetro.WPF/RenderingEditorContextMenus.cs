/*
 * Each static class builds one WPF ContextMenu for one kind of element in the rendering editor and
 * exposes it through a read-only Menu property. Each menu is built in the class's static
 * constructor, so it is created once and the same instance is reused wherever it is shown. Items
 * are MenuItems bound to CommandList commands, and Separators split them into groups. Some classes
 * keep references to particular items and provide Update, which rewrites those items' Header and,
 * for scaling direction, IsEnabled. These changes stay on the shared menu, so callers need to call
 * Update with the current state each time before the menu opens.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    //----------------------------------------------------------------------------
    // Context menus for the rendering editor.
    //----------------------------------------------------------------------------
    static class RenderingEditorObjectContextMenu
    {
        //------------------------------------------------------------------------
        // Property and fields.
        //------------------------------------------------------------------------
        internal static ContextMenu Menu { get; private set; }

        //------------------------------------------------------------------------
        // Constructor.
        //------------------------------------------------------------------------
        static RenderingEditorObjectContextMenu()
        {
            // Item order is the on-screen order: the three add commands, a separator, then delete
            // and paste. The group menu further down builds the same item list independently.
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddGroupCommand });
            Menu.Items.Add(new Separator());
            // Delete and paste sit in the same group after the separator, so they appear together
            // below the add commands.
            Menu.Items.Add(new MenuItem() { Command = CommandList.DeleteCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.PasteCommand });
        }
    }
    //----------------------------------------------------------------------------
    // Context menus for the rendering editor.
    //----------------------------------------------------------------------------
    static class RenderingEditorSymbolContextMenu
    {
        //------------------------------------------------------------------------
        // Fields.
        //------------------------------------------------------------------------
        private static readonly MenuItem addEditScalingItem;

        //------------------------------------------------------------------------
        // Properties and fields.
        //------------------------------------------------------------------------
        internal static ContextMenu Menu { get; private set; }

        //------------------------------------------------------------------------
        // Constructors.
        //------------------------------------------------------------------------
        static RenderingEditorSymbolContextMenu()
        {
            // Items are created once here; later changes go only through Update, which relabels
            // the stored scaling item.
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem() { Command = CommandList.EditSymbolCommand});
            // Kept in a field so Update can relabel it later. The item runs AddScalingCommand
            // whether its caption reads "Add scaling" or "Edit scaling".
            addEditScalingItem = new MenuItem() { Command = CommandList.AddScalingCommand };
            Menu.Items.Add(addEditScalingItem);
            // Separators have no command, so they only split the menu visually into edit, add and
            // delete groups.
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.DeleteCommand });
        }

        //------------------------------------------------------------------------
        // Public interfaces.
        //------------------------------------------------------------------------
        public static void Update(bool hasScaleNode)
        {
            // Maps the flag to a caption: true gives "Edit scaling" and false gives "Add scaling".
            // The header assigned here stays on the shared item until the next call, so a missed
            // call leaves the previous element's caption in place.
            if (hasScaleNode)
                addEditScalingItem.Header = "Edit scaling";
            else
                addEditScalingItem.Header = "Add scaling";
        }
    }

    //----------------------------------------------------------------------------
    // Context menus for the rendering editor.
    //----------------------------------------------------------------------------
    static class RenderingEditorScalingSymbolContextMenu
    {
        //------------------------------------------------------------------------
        // Fields.
        //------------------------------------------------------------------------
        private static readonly MenuItem scalingDirItem;

        /// <summary>
        /// The setter is private and is only assigned in the static constructor below, so every
        /// reader sees the same menu instance.
        /// </summary>
        internal static ContextMenu Menu { get; private set; }

        /// <summary>
        /// Both reading Menu and calling Update trigger this constructor first, so scalingDirItem
        /// is always set before Update uses it.
        /// </summary>
        static RenderingEditorScalingSymbolContextMenu()
        {
            Menu = new ContextMenu();
            // Reference kept so Update can change this item's caption and enabled state to match
            // the current scaling direction.
            scalingDirItem = new MenuItem() { Command = CommandList.SetScalingDirection };
            Menu.Items.Add(scalingDirItem);
            Menu.Items.Add(new Separator());
            // The exit item is fixed; Update never changes it.
            Menu.Items.Add(new MenuItem() { Command = CommandList.ExitScalingCommand});

        }
        /// <summary>
        /// The caption offers the direction the scaling does not currently have. For example,
        /// hv_Vertical shows "Set scaling to horizontal" and enables the item. Any value other than
        /// the two listed falls through to default. The item still runs SetScalingDirection
        /// whatever its caption says.
        /// </summary>
        public static void Update(Pelvetro.VisualDisplay.HorVerType direction)
        {
            switch (direction)
            {
                case Pelvetro.VisualDisplay.HorVerType.hv_Vertical:
                    scalingDirItem.Header = "Set scaling to horizontal";
                    // In WPF a command-bound MenuItem can still appear disabled when the command's
                    // CanExecute returns false, so setting IsEnabled to true does not guarantee
                    // the item can be clicked.
                    scalingDirItem.IsEnabled = true;
                    break;

                case Pelvetro.VisualDisplay.HorVerType.hv_Horizontal:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = true;
                    break;

                // Any direction other than vertical or horizontal shows the vertical caption but
                // disables the item, so the command cannot be chosen from this menu in that state.
                default:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = false;
                    break;
            }
        }
    }

    //----------------------------------------------------------------------------
    // Context menu for lines in the rendering editor.
    //----------------------------------------------------------------------------
    static class RenderingEditorLineContextMenu
    {
        //------------------------------------------------------------------------
        // Fields.
        //------------------------------------------------------------------------
        private static readonly MenuItem addEditScalingItem;

        //------------------------------------------------------------------------
        // Properties and fields.
        //------------------------------------------------------------------------
        internal static ContextMenu Menu { get; private set; }

        //------------------------------------------------------------------------
        // Constructors.
        //------------------------------------------------------------------------
        static RenderingEditorLineContextMenu()
        {
            // Same layout as the symbol menu without its edit-symbol item: scaling item first,
            // then the add commands, then delete.
            Menu = new ContextMenu();
            // Stored so Update can switch its caption between "Add scaling" and "Edit scaling";
            // the command is AddScalingCommand either way.
            addEditScalingItem = new MenuItem() { Command = CommandList.AddScalingCommand };
            Menu.Items.Add(addEditScalingItem);
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.DeleteCommand });
        }

        //------------------------------------------------------------------------
        // Public interfaces.
        //------------------------------------------------------------------------
        public static void Update(bool hasScaleNode)
        {
            // Same mapping as the symbol menu's Update: true gives "Edit scaling" and false gives
            // "Add scaling". This class keeps its own item, so each menu must be updated
            // separately.
            if (hasScaleNode)
                addEditScalingItem.Header = "Edit scaling";
            else
                addEditScalingItem.Header = "Add scaling";
        }
    }
    //----------------------------------------------------------------------------
    // Context menus for the rendering editor.
    //----------------------------------------------------------------------------
    static class RenderingEditorParameterContextMenu
    {
        //------------------------------------------------------------------------
        // Properties and fields.
        //------------------------------------------------------------------------
        internal static ContextMenu Menu { get; private set; }

        //------------------------------------------------------------------------
        // Constructors.
        //------------------------------------------------------------------------
        static RenderingEditorParameterContextMenu()
        {
            // The parameter menu adds AddParamCopyCommand first. It has no separator between that
            // item and the add commands, so all three sit in one group above delete.
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddParamCopyCommand});
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.DeleteCommand });
        }
    }
    //----------------------------------------------------------------------------
    // Context menus for the rendering editor.
    //----------------------------------------------------------------------------
    static class RenderingEditorParameterCopyContextMenu
    {
        //------------------------------------------------------------------------
        // Properties and fields.
        //------------------------------------------------------------------------
        internal static ContextMenu Menu { get; private set; }

        //------------------------------------------------------------------------
        // Constructors.
        //------------------------------------------------------------------------
        static RenderingEditorParameterCopyContextMenu()
        {
            // Same as the parameter menu minus the AddParamCopyCommand item, so a copy offers only
            // the add commands and delete.
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.DeleteCommand });
        }
    }
    //----------------------------------------------------------------------------
    // Context menu for a scaling parameter in the rendering editor.
    //----------------------------------------------------------------------------
    static class RenderingEditorScaleParameterContextMenu
    {
        //------------------------------------------------------------------------
        // Fields.
        //------------------------------------------------------------------------
        public static bool AddRemove;
        /// <summary>
        /// Both item references are filled in the static constructor and are changed only by
        /// Update.
        /// </summary>
        private static readonly MenuItem scalingDirItem;
        private static readonly MenuItem addRemoveItem;
        //------------------------------------------------------------------------
        // Properties and fields.
        //------------------------------------------------------------------------
        internal static ContextMenu Menu { get; private set; }

        //------------------------------------------------------------------------
        // Constructors.
        //------------------------------------------------------------------------
        static RenderingEditorScaleParameterContextMenu()
        {
            // This menu has two items and no separators; both are relabelled by Update.
            Menu = new ContextMenu();
            // Bound to AddParameterToScalingCommand for both its "Add to scaling" and "Remove from
            // scaling" captions.
            addRemoveItem = new MenuItem() { Command = CommandList.AddParameterToScalingCommand };
            Menu.Items.Add(addRemoveItem);
            scalingDirItem = new MenuItem() { Command = CommandList.SetScalingDirection };
            Menu.Items.Add(scalingDirItem);
        }

        //------------------------------------------------------------------------
        // Public interfaces.
        //------------------------------------------------------------------------
        public static void Update(bool addRemove, Pelvetro.VisualDisplay.HorVerType direction)
        {
            // The public AddRemove field keeps the flag from the last call, so other code can read
            // which caption the shared menu is showing.
            AddRemove = addRemove;
            if (addRemove)
                addRemoveItem.Header = "Add to scaling";
            else
                addRemoveItem.Header = "Remove from scaling";
            // The direction mapping is the same as in the scaling-symbol menu: vertical offers
            // horizontal, horizontal offers vertical, and anything else disables the item.
            switch (direction)
            {
                case Pelvetro.VisualDisplay.HorVerType.hv_Vertical:
                    scalingDirItem.Header = "Set scaling to horizontal";
                    scalingDirItem.IsEnabled = true;
                    break;

                case Pelvetro.VisualDisplay.HorVerType.hv_Horizontal:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = true;
                    break;

                // An unrecognised direction leaves the item disabled with the vertical caption.
                default:
                    scalingDirItem.Header = "Set scaling to vertical";
                    scalingDirItem.IsEnabled = false;
                    break;
            }
        }
    }
    //----------------------------------------------------------------------------
    // Context menu for a group that is part of a scaling node in the rendering
    // editor.
    //----------------------------------------------------------------------------
    static class RenderingEditorGroupScalingContextMenu
    {
        //------------------------------------------------------------------------
        // Fields.
        //------------------------------------------------------------------------
        public static bool AddRemove;
        /// <summary>
        /// Same structure as the scale-parameter menu; the two classes hold separate items and
        /// separate AddRemove values, so an Update on one does not affect the other.
        /// </summary>
        private static readonly MenuItem scalingDirItem;
        private static readonly MenuItem addRemoveItem;
        //------------------------------------------------------------------------
        // Properties and fields.
        //------------------------------------------------------------------------
        internal static ContextMenu Menu { get; private set; }

        //------------------------------------------------------------------------
        // Constructors.
        //------------------------------------------------------------------------
        static RenderingEditorGroupScalingContextMenu()
        {
            Menu = new ContextMenu();
            // Like the parameter variant, this uses AddParameterToScalingCommand under both
            // captions; only the Header tells the user which action applies.
            addRemoveItem = new MenuItem() { Command = CommandList.AddParameterToScalingCommand };
            Menu.Items.Add(addRemoveItem);
            scalingDirItem = new MenuItem() { Command = CommandList.SetScalingDirection };
            Menu.Items.Add(scalingDirItem);
        }

        //------------------------------------------------------------------------
        // Public interfaces.
        //------------------------------------------------------------------------
        public static void Update(bool addRemove, Pelvetro.VisualDisplay.HorVerType direction)
        {
            // The flag is stored before the captions change, so AddRemove matches what the menu
            // shows once Update returns.
            AddRemove = addRemove;
            if (addRemove)
                addRemoveItem.Header = "Add to scaling";
            else
                addRemoveItem.Header = "Remove from scaling";
            // Direction handling: hv_Vertical gives "Set scaling to horizontal" enabled,
            // hv_Horizontal gives "Set scaling to vertical" enabled, and any other value gives the
            // vertical caption disabled.
            switch (direction)
            {
                case Pelvetro.VisualDisplay.HorVerType.hv_Vertical:
                    scalingDirItem.Header = "Set scaling to horizontal";
                    scalingDirItem.IsEnabled = true;
                    break;

                case Pelvetro.VisualDisplay.HorVerType.hv_Horizontal:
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
    //----------------------------------------------------------------------------
    // Context menu fro a group in the rendering editor.
    //----------------------------------------------------------------------------
    static class RenderingEditorGroupContextMenu
    {
        //------------------------------------------------------------------------
        // Properties and fields.
        //------------------------------------------------------------------------
        internal static ContextMenu Menu { get; private set; }

        //------------------------------------------------------------------------
        // Constructors.
        //------------------------------------------------------------------------
        static RenderingEditorGroupContextMenu()
        {
            // Same item list and order as the object menu above; the two are built separately, so
            // a change to one does not carry to the other.
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddSymbolCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddGroupCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem() { Command = CommandList.DeleteCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.PasteCommand });
        }
    }
    //----------------------------------------------------------------------------
    // Context menu for areas in the rendering editor that are not elements
    // of the mathematical display.
    //----------------------------------------------------------------------------
    static class RenderingEditorCanvasContextMenu
    {
        //------------------------------------------------------------------------
        // Properties and fields.
        //------------------------------------------------------------------------
        internal static ContextMenu Menu { get; private set; }

        //------------------------------------------------------------------------
        // Constructors.
        //------------------------------------------------------------------------
        static RenderingEditorCanvasContextMenu()
        {
            // The canvas menu has only the three add commands, with no delete or paste, because no
            // element is under the pointer.
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem() { Command =  CommandList.AddSymbolCommand});
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddLineCommand });
            Menu.Items.Add(new MenuItem() { Command = CommandList.AddGroupCommand });
        }
    }
}
