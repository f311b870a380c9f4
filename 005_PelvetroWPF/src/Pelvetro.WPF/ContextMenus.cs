/*
 * Builds the shared WPF context menus for the locations tree, one static ContextMenu per class,
 * each made once on first use. Every item carries a command from LocationsCommands, so the command
 * bindings on the element where the menu opens decide whether the item is enabled and what it
 * does. LocationTreeItemContent.GetContextMenu picks a menu by tree type and node kind. Each class
 * hands out the same instance every time, so a change to one of its items (as
 * EditReferencesLibraryContextMenu.Update makes) is seen at the next opening anywhere.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    internal static class LocationContextMenu
    {
        /// <summary>
        /// Set once by the static constructor and never replaced, so every caller gets this same
        /// menu instance.
        /// </summary>
        internal static ContextMenu Menu { get; private set; }

        static LocationContextMenu()
        {
            Menu = new ContextMenu();
            // Items with no Header take their text from the command when it is a RoutedUICommand,
            // as WPF's MenuItem does.
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.PublishCommand });
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.NewLibraryCommand });
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.RemoveCommand });
            // Separators only split the items into groups; they carry no command.
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.RefreshCommand });
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.ValidateCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.OpenFileExplorerCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.LocationPropertiesCommand });
        }
    }

    /// <summary>
    /// Used for location nodes outside the edit-reference trees that are not an editable
    /// LibraryLocationsItemContent in the location list; it leaves out the publish, new library,
    /// validate and file explorer items.
    /// </summary>
    internal static class OnlineLocationContextMenu
    {
        internal static ContextMenu Menu { get; private set; }

        static OnlineLocationContextMenu()
        {
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.SelectLocationVersionCommand });
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.RemoveCommand });
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.RefreshCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.LocationPropertiesCommand });
        }
    }

    /// <summary>
    /// Used for location nodes in both edit-reference trees, with no remove item, since those trees
    /// only pick versions and references.
    /// </summary>
    internal static class EditReferencesLocationContextMenu
    {
        internal static ContextMenu Menu { get; private set; }

        static EditReferencesLocationContextMenu()
        {
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.SelectLocationVersionCommand });
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.RefreshCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.NewLibraryCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.OpenFileExplorerCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.LocationPropertiesCommand });
        }
    }

    internal static class EditReferencesLibraryContextMenu
    {
        internal static ContextMenu Menu { get; private set; }
        /// <summary>
        /// Kept in a field because Update rewrites this item's header in place after the menu is
        /// built.
        /// </summary>
        private static readonly MenuItem isActive;

        static EditReferencesLibraryContextMenu()
        {
            Menu = new ContextMenu();
            isActive = new MenuItem {Command = LocationsCommands.AddRefCommand};
            Menu.Items.Add(isActive);
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.LibraryPropertiesCommand });
        }

        /// <summary>
        /// Because the menu is shared, the header reflects whichever node last called this.
        /// GetContextMenu calls it just before returning the menu. Example: a node with IsIncluded
        /// true shows "Remove reference". The command stays AddRefCommand either way.
        /// </summary>
        public static void Update(LocationTreeItemContent item)
        {
            isActive.Header = item.IsIncluded ? "Remove reference" : "Add reference";
        }
    }

    /// <summary>
    /// Used for library nodes in the location list tree only.
    /// </summary>
    internal static class LibraryContextMenu
    {
        internal static ContextMenu Menu { get; private set; }

        static LibraryContextMenu()
        {
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.RenameCommand });
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.DeleteCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.LibraryPropertiesCommand });
        }
    }

    /// <summary>
    /// Folder menu for the edit-reference trees: it has no rename or delete.
    /// </summary>
    internal static class EditReferencesFolderContextMenu
    {
        internal static ContextMenu Menu { get; private set; }

        static EditReferencesFolderContextMenu()
        {
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.NewLibraryCommand });
            Menu.Items.Add(new Separator());
            // An explicit Header replaces the command's own text for this item.
            Menu.Items.Add(new MenuItem
            {
                Command = LocationsCommands.OpenFileExplorerCommand,
                Header = "Open folder in File Explorer"
            });
        }
    }

    /// <summary>
    /// Folder menu for every tree but the edit-reference and online-document ones, the second of
    /// which shows no folder menu at all.
    /// </summary>
    internal static class FolderContextMenu
    {
        internal static ContextMenu Menu { get; private set; }

        static FolderContextMenu()
        {
            Menu = new ContextMenu();
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.NewLibraryCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.RenameCommand });
            Menu.Items.Add(new MenuItem { Command = LocationsCommands.DeleteCommand });
            Menu.Items.Add(new Separator());
            Menu.Items.Add(new MenuItem
            {
                Command = LocationsCommands.OpenFileExplorerCommand,
                Header = "Open folder in File Explorer"
            });
        }
    }
}
