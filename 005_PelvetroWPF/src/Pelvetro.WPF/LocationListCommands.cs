/*
 * Builds one shared set of routed commands for the main window's location and library views, each
 * with its menu text, a name and, for a few, a default key gesture. Controls refer to these static
 * instances from XAML or code, and command bindings on the window or its controls supply the
 * Executed and CanExecute handlers. Bindings match the command object itself, not its text, so
 * commands with the same label stay distinct. Key gestures come from KeyAssignments, so key
 * choices live in one place.
 */
using System.Windows.Input;
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
    /// <summary>
    /// list of remote/local library commands available on the main window
    /// </summary>
    public static class LocationsCommands  // command list for main window
    {
        // existing public commands
        public static RoutedUICommand AddLocalLocationCommand { get; }
        public static RoutedUICommand AddPublicLocationCommand { get; }
        public static RoutedUICommand AddDevelopmentLocationCommand { get; }
        public static RoutedUICommand ExportLocationsCommand { get; }
        public static RoutedUICommand ImportLocationsCommand { get; }
        public static RoutedUICommand RemoveCommand { get; }
        public static RoutedUICommand EditCommand  { get; }
        public static RoutedUICommand SelectLocationVersionCommand   { get; }
        public static RoutedUICommand PublishCommand   { get; }
        public static RoutedUICommand RefreshCommand   { get; }
        public static RoutedUICommand ValidateCommand   { get; }
        public static RoutedUICommand OpenFileExplorerCommand   { get; }
        public static RoutedUICommand TestCommand   { get; }
        public static RoutedUICommand AddRefCommand   { get; }
        public static RoutedUICommand RemoveRefCommand   { get; }
        public static RoutedUICommand SelectPathCommand   { get; }
        public static RoutedUICommand SelectFilesCommand   { get; }
        public static RoutedUICommand CheckAllFilesCommand   { get; }
        public static RoutedUICommand UncheckAllFilesCommand   { get; }
        // places on single location in contents
        public static RoutedUICommand NewLibraryCommand { get; }
        public static RoutedUICommand OpenDocCommand { get; }
        public static RoutedUICommand DeleteCommand { get; }
        public static RoutedUICommand RenameCommand { get; }
        public static RoutedUICommand LibraryPropertiesCommand { get; }
        public static RoutedUICommand LocationPropertiesCommand { get; }
        // command list with keys for window
        static LocationsCommands()
        {
            // The static constructor runs once, before the first use of any property, and get-only
            // static properties can be set only here, so every consumer shares these same
            // instances.
            AddLocalLocationCommand  =  new RoutedUICommand ("Add local location", nameof(AddLocalLocationCommand), typeof(LocationsCommands));
            AddPublicLocationCommand  =  new RoutedUICommand ("Add public location", nameof(AddPublicLocationCommand), typeof(LocationsCommands));
            AddDevelopmentLocationCommand  =  new RoutedUICommand ("Add development location", nameof(AddDevelopmentLocationCommand), typeof(LocationsCommands));
            ExportLocationsCommand  =  new RoutedUICommand ("Export locations", nameof(ExportLocationsCommand), typeof(LocationsCommands));
            ImportLocationsCommand  =  new RoutedUICommand ("Import locations", nameof(ImportLocationsCommand), typeof(LocationsCommands));
            // Delete is tied to both RemoveCommand and RemoveRefCommand, so which one runs on a
            // key press depends on which has a command binding along the focused element's route.
            RemoveCommand  =  new RoutedUICommand ("Remove location", nameof(RemoveCommand), typeof(LocationsCommands), new InputGestureCollection { KeyAssignments.gestureDelete });
            // This command is registered under the name EditURLCommand rather than its property
            // name, so any lookup by the command's Name must use that string.
            EditCommand  =  new RoutedUICommand ("Edit location...", "EditURLCommand", typeof(LocationsCommands));
            SelectLocationVersionCommand  =  new RoutedUICommand ("Select version...", nameof(SelectLocationVersionCommand), typeof(LocationsCommands));
            PublishCommand  =  new RoutedUICommand ("Publish location...", nameof(PublishCommand), typeof(LocationsCommands));
            RefreshCommand  =  new RoutedUICommand ("Refresh location", nameof(RefreshCommand), typeof(LocationsCommands));
            ValidateCommand  =  new RoutedUICommand ("Validate location", nameof(ValidateCommand), typeof(LocationsCommands));
            OpenFileExplorerCommand  =  new RoutedUICommand ("Open location in File Explorer", nameof(OpenFileExplorerCommand), typeof(LocationsCommands));
            // A command created without an InputGestureCollection, like this one, has no keyboard
            // shortcut and runs only from controls or code that invoke it.
            TestCommand = new RoutedUICommand("Test location", nameof(TestCommand), typeof(LocationsCommands));
            // Enter raises Add reference wherever this command has a binding along the focused
            // element's route.
            AddRefCommand  =  new RoutedUICommand ("Add reference", nameof(AddRefCommand), typeof(LocationsCommands), new InputGestureCollection { KeyAssignments.gestureEnter });
            RemoveRefCommand  =  new RoutedUICommand ("Remove reference", nameof(RemoveRefCommand), typeof(LocationsCommands), new InputGestureCollection { KeyAssignments.gestureDelete });
            // SelectPathCommand and SelectFilesCommand share the text Select, as do the two
            // Properties commands further down, but they differ in instance and Name, so each
            // binding still reaches its own handler.
            SelectPathCommand  =  new RoutedUICommand ("Select", nameof(SelectPathCommand), typeof(LocationsCommands));
            SelectFilesCommand  =  new RoutedUICommand ("Select", nameof(SelectFilesCommand), typeof(LocationsCommands));
            CheckAllFilesCommand  =  new RoutedUICommand ("Check all", nameof(CheckAllFilesCommand), typeof(LocationsCommands));
            UncheckAllFilesCommand  =  new RoutedUICommand ("Uncheck all", nameof(UncheckAllFilesCommand), typeof(LocationsCommands));
            // Like the rest of this group, the content commands carry no gesture and are reached
            // only through menus or buttons that name them.
            NewLibraryCommand = new RoutedUICommand("Add new library...", nameof(NewLibraryCommand), typeof(LocationsCommands));
            OpenDocCommand = new RoutedUICommand("Open document", nameof(OpenDocCommand), typeof(LocationsCommands));
            DeleteCommand = new RoutedUICommand("Delete", nameof(DeleteCommand), typeof(LocationsCommands));
            RenameCommand = new RoutedUICommand("Rename", nameof(RenameCommand), typeof(LocationsCommands));
            LibraryPropertiesCommand = new RoutedUICommand("Properties", nameof(LibraryPropertiesCommand), typeof(LocationsCommands));
            LocationPropertiesCommand = new RoutedUICommand("Properties", nameof(LocationPropertiesCommand), typeof(LocationsCommands));
        }
    }
 }
