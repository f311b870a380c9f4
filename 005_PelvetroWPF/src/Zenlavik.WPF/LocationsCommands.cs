/*
 * Declares static routed commands, each created once with a display text, a name and this class as
 * owner. A MenuItem bound to one of them without its own Header shows that text as its label. The
 * handlers run wherever CommandBindings for these instances are added.
 */
using Zenlavik.DataController;
using System.Windows.Input;

namespace Zenlavik.WPF {

    public static class LocationsCommands {

        /// <summary>
        /// Each property returns the same instance on every read, so a CommandBinding added for it
        /// matches items bound to it anywhere.
        /// </summary>
        public static RoutedUICommand AddLocalLocationCommand { get; } = new RoutedUICommand("Add local location", "AddLocalLocationCommand", typeof(LocationsCommands));
        public static RoutedUICommand AddPublicLocationCommand { get; } = new RoutedUICommand("Add public location", "AddPublicLocationCommand", typeof(LocationsCommands));
        public static RoutedUICommand AddDevelopmentLocationCommand { get; } = new RoutedUICommand("Add development location", "AddDevelopmentLocationCommand", typeof(LocationsCommands));
        public static RoutedUICommand ExportLocationsCommand { get; } = new RoutedUICommand("Export locations", "ExportLocationsCommand", typeof(LocationsCommands));
        public static RoutedUICommand ImportLocationsCommand { get; } = new RoutedUICommand("Import locations", "ImportLocationsCommand", typeof(LocationsCommands));
        /// <summary>
        /// The gesture collection attaches Delete as a shortcut. RemoveRefCommand carries the same
        /// gesture, so which one a key press runs depends on which command has a CommandBinding
        /// along the focused element's route.
        /// </summary>
        public static RoutedUICommand RemoveCommand { get; } = new RoutedUICommand("Remove location", "RemoveCommand", typeof(LocationsCommands), new InputGestureCollection { KeyAssignments.gestureDelete });
        /// <summary>
        /// The Name passed is EditURLCommand, and that is what this command reports as its Name.
        /// </summary>
        public static RoutedUICommand EditCommand { get; } = new RoutedUICommand("Edit location...", "EditURLCommand", typeof(LocationsCommands));
        public static RoutedUICommand SelectLocationVersionCommand { get; } = new RoutedUICommand("Select version...", "SelectLocationVersionCommand", typeof(LocationsCommands));
        public static RoutedUICommand PublishCommand { get; } = new RoutedUICommand("Publish location...", "PublishCommand", typeof(LocationsCommands));
        public static RoutedUICommand RefreshCommand { get; } = new RoutedUICommand("Refresh location", "RefreshCommand", typeof(LocationsCommands));
        public static RoutedUICommand ValidateCommand { get; } = new RoutedUICommand("Validate location", "ValidateCommand", typeof(LocationsCommands));
        public static RoutedUICommand OpenFileExplorerCommand { get; } = new RoutedUICommand("Open location in File Explorer", "OpenFileExplorerCommand", typeof(LocationsCommands));
        public static RoutedUICommand TestCommand { get; } = new RoutedUICommand("Test location", "TestCommand", typeof(LocationsCommands));

        /// <summary>
        /// Enter is attached as a shortcut, so pressing it where this command is bound runs the
        /// add-reference handler.
        /// </summary>
        public static RoutedUICommand AddRefCommand { get; } = new RoutedUICommand("Add reference", "AddRefCommand", typeof(LocationsCommands), new InputGestureCollection { KeyAssignments.gestureEnter });
        public static RoutedUICommand RemoveRefCommand { get; } = new RoutedUICommand("Remove reference", "RemoveRefCommand", typeof(LocationsCommands), new InputGestureCollection { KeyAssignments.gestureDelete });

        /// <summary>
        /// SelectPathCommand and SelectFilesCommand share the label Select but are separate
        /// instances, so each needs its own binding.
        /// </summary>
        public static RoutedUICommand SelectPathCommand { get; } = new RoutedUICommand("Select", "SelectPathCommand", typeof(LocationsCommands));
        public static RoutedUICommand SelectFilesCommand { get; } = new RoutedUICommand("Select", "SelectFilesCommand", typeof(LocationsCommands));
        public static RoutedUICommand CheckAllFilesCommand { get; } = new RoutedUICommand("Check all", "CheckAllFilesCommand", typeof(LocationsCommands));
        public static RoutedUICommand UncheckAllFilesCommand { get; } = new RoutedUICommand("Uncheck all", "UncheckAllFilesCommand", typeof(LocationsCommands));

        public static RoutedUICommand NewLibraryCommand { get; } = new RoutedUICommand("Add new library...", "NewLibraryCommand", typeof(LocationsCommands));
        public static RoutedUICommand OpenDocCommand { get; } = new RoutedUICommand("Open document", "OpenDocCommand", typeof(LocationsCommands));
        public static RoutedUICommand DeleteCommand { get; } = new RoutedUICommand("Delete", "DeleteCommand", typeof(LocationsCommands));
        public static RoutedUICommand RenameCommand { get; } = new RoutedUICommand("Rename", "RenameCommand", typeof(LocationsCommands));
        /// <summary>
        /// Library and location properties also share a label; each handler must be bound to its
        /// specific instance.
        /// </summary>
        public static RoutedUICommand LibraryPropertiesCommand { get; } = new RoutedUICommand("Properties", "LibraryPropertiesCommand", typeof(LocationsCommands));
        public static RoutedUICommand LocationPropertiesCommand { get; } = new RoutedUICommand("Properties", "LocationPropertiesCommand", typeof(LocationsCommands));

    }

}
