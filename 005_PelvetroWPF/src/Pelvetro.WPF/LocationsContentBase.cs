/*
 * Base for windows that show the locations tree. It holds the data provider, a
 * LocationsTreeContent whose ActiveContent is the selected node, and the open document's location
 * versions when there are any. SetupCommands binds the LocationsCommands used by the context menus
 * to handlers here; each handler reads TreeContent.ActiveContent and acts only when it is a
 * LibraryLocationsItemContent (a location) or a LibraryTreeNodeContent (a folder or library).
 * Property and version choices open modal dialogs owned by View, and changes go out as commands
 * through ProcessCommand. TreeContent must be assigned before any command is queried, since every
 * handler dereferences it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public abstract class LocationsContentBase : ContentBase
    {
        protected readonly IDataProvider dataProvider;
        public LocationsTreeContent TreeContent;
        /// <summary>
        /// Handed to GetLibraryIdentifier when library properties are shown, and checked before a
        /// chosen version is sent as a command.
        /// </summary>
        public LocationVersionList Versions;

        /// <summary>
        /// Fixed at Unchanged; this content never reports edits of its own.
        /// </summary>
        public override EditType EditMode => EditType.Unchanged;

        public override IDataProvider DataProvider => dataProvider;

        /// <summary>
        /// A null parent makes this the root of its content chain.
        /// </summary>
        public LocationsContentBase(IDataProvider dataProvider) : base(null)
        {
            this.dataProvider = dataProvider;
        }

        public override void ProcessCommand(IActionCommand command)
        {
            // The command is updated before the provider sees it; swapping the two lines would
            // send it unprepared.
            UpdateCommand(command);
            dataProvider.ProcessCommand(command);
        }

        internal override IInputElement MouseElement()
        {
            return View;
        }

        /// <summary>
        /// Refresh has no CanExecute handler, so WPF treats it as always executable.
        /// SelectLocationVersion reuses the location-properties test, so it is enabled only on
        /// location nodes.
        /// </summary>
        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commands = base.SetupCommands();
            commands.Add(new CommandBinding(LocationsCommands.NewLibraryCommand,
                ExecuteNewLibrary,
                CanExecuteNewLibrary));
            commands.Add(new CommandBinding(LocationsCommands.RefreshCommand,
                ExecuteRefresh));

            commands.Add(new CommandBinding(LocationsCommands.OpenFileExplorerCommand,
                ExecuteOpenFileExplorer,
                CanExecuteOpenFileExplorer));
            commands.Add(new CommandBinding(LocationsCommands.LibraryPropertiesCommand,
                ExecutePropertiesCommand,
                CanExecutePropertiesCommand));
            commands.Add(new CommandBinding(LocationsCommands.LocationPropertiesCommand,
                ExecuteLocationPropertiesCommand,
                CanExecuteLocationPropertiesCommand));
            commands.Add(new CommandBinding(LocationsCommands.SelectLocationVersionCommand,
                ExecuteSelectLocationVersion,
                CanExecuteLocationPropertiesCommand));
            return commands;
        }

        // shows the location at the version picked, and keeps it in the document's versions
        private void ExecuteSelectLocationVersion(object sender, ExecutedRoutedEventArgs e)
        {
            if (TreeContent.ActiveContent is not LibraryLocationsItemContent itemContent)
                return;
            // The dialog binds to this content's view model and reads the choice back from
            // SelectedItem after it closes.
            SelectLocationVersionContent versionContent = new SelectLocationVersionContent(itemContent, itemContent.TreeType);
            SelectLocationVersion dialog = new SelectLocationVersion
            {
                Owner = View as Window,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = true,
                ResizeMode = ResizeMode.NoResize,
                DataContext = versionContent.ViewModel
            };
            // ShowDialog returns a nullable bool; null counts as cancel. Nothing changes unless
            // the user confirms and an item is chosen.
            if (dialog.ShowDialog().GetValueOrDefault() && versionContent.SelectedItem != null)
            {
                // The tree node takes the new version first; the document is told only afterwards.
                itemContent.Update(versionContent.SelectedItem);
                if (Versions != null)   // a document is open
                    ProcessCommand(new NotifySetLocationVersion(itemContent.Location.Key, versionContent.SelectedItem));
            }
        }

        /// <summary>
        /// Enabled for a location whose own location allows new items at the node's version, or for
        /// a folder whose owning location does; libraries, plugins and empty selections stay
        /// disabled. Handled stops the query from routing further up.
        /// </summary>
        private void CanExecuteNewLibrary(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            LibraryLocationsItemContent itemContent = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (itemContent != null)
            {
                if (itemContent.Location.EditableNew(itemContent.Version))
                    e.CanExecute = true;
            }
            else
            {
                LibraryTreeNodeContent nodeContent = TreeContent.ActiveContent as LibraryTreeNodeContent;
                if (nodeContent != null)
                {
                    SymLocation location = GetLocation(nodeContent);
                    if (nodeContent.NodeType == LibraryTreeNodeType.Folder && location != null &&
                        location.EditableNew(nodeContent.Version))
                        e.CanExecute = true;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Climbs ParentContent until it meets a location node. Example: a folder inside a folder
        /// inside a location takes two steps up. It returns null at the top of the chain.
        /// </summary>
        private static SymLocation GetLocation(ContentBase treeContent)
        {
            if (treeContent == null)
                return null;
            LibraryLocationsItemContent itemContent = treeContent as LibraryLocationsItemContent;
            if (itemContent != null)
                return itemContent.Location;
            return GetLocation(treeContent.ParentContent);
        }

        private void ExecuteNewLibrary(object sender, ExecutedRoutedEventArgs e)
        {
            // The active item is passed as is; the CanExecute handler above keeps this from
            // running without a location or folder selected.
            NewNodeCommand c = new NewNodeCommand(this, TreeContent.ActiveItem);
            ProcessCommand(c);
        }

        private void ExecuteRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a location node refreshes; for any other selection nothing happens.
            LibraryLocationsItemContent itemContent = TreeContent.ActiveContent as LibraryLocationsItemContent;
            itemContent?.Refresh();
        }

        /// <summary>
        /// The same test as for new libraries: the location, or the folder's owning location, must
        /// allow new items at the node's version.
        /// </summary>
        private void CanExecuteOpenFileExplorer(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            LibraryLocationsItemContent itemContent = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (itemContent != null)
            {
                if (itemContent.Location.EditableNew(itemContent.Version))
                    e.CanExecute = true;
            }
            else
            {
                LibraryTreeNodeContent nodeContent = TreeContent.ActiveContent as LibraryTreeNodeContent;
                if (nodeContent != null)
                {
                    SymLocation location = GetLocation(nodeContent);
                    if (nodeContent.NodeType == LibraryTreeNodeType.Folder && location != null &&
                        location.EditableNew(nodeContent.Version))
                        e.CanExecute = true;
                }
            }

            e.Handled = true;
        }

        private void ExecuteOpenFileExplorer(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                LibraryLocationsItemContent itemContent = TreeContent.ActiveContent as LibraryLocationsItemContent;
                if (itemContent != null)
                {
                    // UseShellExecute lets the shell open a directory path in its file browser,
                    // which a direct process start could not.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = itemContent.Location.EditablePath, UseShellExecute = true,
                        WorkingDirectory = itemContent.Location.EditablePath
                    });
                }
                else
                {
                    LibraryTreeNodeContent nodeContent = TreeContent.ActiveContent as LibraryTreeNodeContent;
                    if (nodeContent != null && nodeContent.NodeType == LibraryTreeNodeType.Folder)
                    {
                        // The folder's path is its RelativeName below its location's EditablePath.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                            Path.Combine(nodeContent.GetLocation().EditablePath, nodeContent.RelativeName)) { UseShellExecute = true });
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error opening file explorer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CanExecutePropertiesCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only library nodes qualify; plugins and folders are excluded even though the library
            // menu in the edit-reference trees also serves plugins.
            e.CanExecute = TreeContent.ActiveContent is LibraryTreeNodeContent nodeContent &&
                           nodeContent.NodeType == LibraryTreeNodeType.Library;
            e.Handled = true;
        }

        private void ExecutePropertiesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryPropertiesContent libraryDocument = null;
            LibraryTreeNodeContent nodeContent = TreeContent.ActiveContent as LibraryTreeNodeContent;
            if (nodeContent != null)
            {
                if (nodeContent.NodeType == LibraryTreeNodeType.Library)
                {
                    SymLocation location = nodeContent.GetLocation();
                    if (location != null)
                    {
                        // The key joins the location's URI with the node's relative name as a
                        // regular library; it is then resolved against the document versions,
                        // which are null when no document is open.
                        LibraryKey libraryKey = new LibraryKey(location.LocationUri, nodeContent.RelativeName,
                            LibraryKeyType.Regular);
                        LibraryIdentifier libraryIdentifier = MathCommon.Configuration.GetLibraryIdentifier(libraryKey, Versions);
                        libraryDocument = new LibraryPropertiesContent(libraryIdentifier, this);
                    }
                }
            }

            // Stays null when the node is not a library or has no location, and then no dialog
            // opens.
            if (libraryDocument != null)
            {
                LibraryProperties properties = new LibraryProperties
                {
                    Owner = View as Window,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ShowInTaskbar = true,
                    ResizeMode = ResizeMode.NoResize,
                    DataContext = libraryDocument.ViewModel
                };
                properties.ShowDialog();
            }
        }

        private void CanExecuteLocationPropertiesCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Location nodes only; the same test gates the version selection command.
            e.CanExecute = TreeContent.ActiveContent is LibraryLocationsItemContent;
            e.Handled = true;
        }

        private void ExecuteLocationPropertiesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            LocationPropertiesContent locationDocument = null;
            LibraryLocationsItemContent itemContent = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (itemContent != null)
            {
                locationDocument = new LocationPropertiesContent(itemContent.Location, this);
            }

            if (locationDocument != null)
            {
                LocationProperties properties = new LocationProperties
                {
                    Owner = View as Window,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ShowInTaskbar = true,
                    ResizeMode = ResizeMode.NoResize,
                    DataContext = locationDocument.ViewModel
                };
                properties.ShowDialog();
            }
        }
    }
}
