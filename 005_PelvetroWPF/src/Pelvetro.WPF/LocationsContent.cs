/*
 * Backs the locations dialog: it maps the dialog's routed commands to command objects and updates
 * the location tree when those commands report back. The constructor builds a tree over the
 * configured location list and a view model for it, and borrows the open document's versions if
 * there is one. Most Execute handlers take the tree's active selection, wrap it in a command and
 * pass it to ProcessCommand. CommandComplete then changes the tree or the versions according to
 * the command type. Export and import read and write the configured location list as XML directly.
 * Import also replaces the tree and tells the view model so the view rebinds.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The content master data object for the LocationsDlg
    /// </summary>
    public class LocationsContent : LocationsContentBase
    {
        public LocationsContent(IDataProvider dataProvider) : base(dataProvider)
        {
            // The tree is built as a LocationList tree. The delete and rename checks below enable
            // only for nodes whose TreeType is LocationList, so this type is what lets those
            // commands apply.
            TreeContent = new LocationsTreeContent(this, UICommon.Configuration.SymLocations.Items, LocationTreeType.LocationList, dataProvider);
            // The view model's TreeViewModel getter reads TreeContent.ViewModel on each get, so it
            // always returns whatever tree TreeContent holds at that moment.
            ViewModel = new LocationsViewModel(this);

            // If there's a current doc, use it's versions
            if (dataProvider.Doc != null)
            {
                // With no open document, Versions keeps whatever value it already had.
                Versions = dataProvider.Doc.Settings.Versions;
            }
        }

        /// <summary>
        /// Command types not named in the switch are ignored.
        /// </summary>
        public override void CommandComplete(IActionCommand command)
        {
            switch (command.Command)
            {
                case ActionCommandType.RemoveLocation:
                    {
                        if (command is RemoveLocationCommand removeLocationCommand)
                        {
                            // The tree node is found by the location object the remove command
                            // carried. If no node matches, the tree is left unchanged.
                            var locationViewModel = TreeContent.FindLocation(removeLocationCommand.Location);
                            if (locationViewModel != null)
                            {
                                TreeContent.Items.Remove(locationViewModel);
                            }
                        }
                        break;
                    }
                case ActionCommandType.SetLocationVersion:

                    if (command is NotifySetLocationVersion notifySetLocation)
                    {
                        // Records the version under the location's key in Versions.
                        Versions.Set(notifySetLocation.LocationKey, notifySetLocation.Version);
                    }

                    break;

                case ActionCommandType.AddPublicLocation:
                case ActionCommandType.AddLocalLocation:
                case ActionCommandType.AddDevelopmentLocation:
                    {
                        // A completed add rebuilds the whole tree with Setup, so the new location
                        // appears. A cancelled add shows an error. Any other status does nothing.
                        if (command.Status == ActionCommandStatus.Complete)
                        {
                            TreeContent.Setup();
                        }
                        else if (command.Status == ActionCommandStatus.Cancelled)
                        {
                            MessageBox.Show("An error occurred adding the location", "Error adding location");
                        }
                        break;
                    }
            }
        }

        internal override CommandBindingCollection SetupCommands()
        {
            // Base bindings come first and this dialog's bindings are appended. The add, export
            // and import bindings have no CanExecute handler, and WPF treats such a binding as
            // always executable.
            var result = base.SetupCommands();

            result.Add(new CommandBinding(LocationsCommands.AddLocalLocationCommand, ExecuteAddLocalLocation));
            result.Add(new CommandBinding(LocationsCommands.AddDevelopmentLocationCommand, ExecuteAddDevelopmentLocation));
            result.Add(new CommandBinding(LocationsCommands.AddPublicLocationCommand, ExecuteAddPublicLocation));

            result.Add(new CommandBinding(LocationsCommands.ExportLocationsCommand, ExecuteExportLocations));
            result.Add(new CommandBinding(LocationsCommands.ImportLocationsCommand, ExecuteImportLocations));

            result.Add(new CommandBinding(LocationsCommands.EditCommand, ExecuteEdit, CanExecuteEdit));
            result.Add(new CommandBinding(LocationsCommands.RemoveCommand, ExecuteRemove, CanExecuteRemove));
            result.Add(new CommandBinding(LocationsCommands.PublishCommand, ExecutePublish, CanExecutePublish));
            result.Add(new CommandBinding(LocationsCommands.DeleteCommand, ExecuteDeleteNode, CanExecuteDeleteNode));
            result.Add(new CommandBinding(LocationsCommands.RenameCommand, ExecuteRenameNode, CanExecuteRenameNode));
            result.Add(new CommandBinding(LocationsCommands.ValidateCommand, ExecuteValidate, CanExecuteValidate));

            return result;
        }

        private void ExecuteAddPublicLocation(object sender, ExecutedRoutedEventArgs e)
        {
            var command = new AddPublicLocationCommand(this);
            ProcessCommand(command);
        }

        private void ExecuteAddDevelopmentLocation(object sender, ExecutedRoutedEventArgs e)
        {
            var command = new AddDevelopmentLocationCommand(this);
            ProcessCommand(command);
        }

        private void ExecuteAddLocalLocation(object sender, ExecutedRoutedEventArgs e)
        {
            var command = new AddLocalLocationCommand(this);
            ProcessCommand(command);
        }

        private void ExecuteExportLocations(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
            dlg.Title = "Export location list";
            dlg.FileName = "LocationListExport";
            dlg.InitialDirectory = NameManager.SymDirectory;

            // ShowDialog returns a nullable bool, so comparing to true treats both false and null
            // as cancel.
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // The whole configured location list is exported, not just the current selection.
                // Saving to an existing file name overwrites it.
                var locations = UICommon.Configuration.SymLocations;
                var xml = new XDocument();
                xml.Add(locations.ToXml());
                xml.Save(dlg.FileName);
            }
        }

        private void ExecuteImportLocations(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
            dlg.Title = "Import location list";           
            dlg.InitialDirectory = NameManager.SymDirectory;

            var result = dlg.ShowDialog();
            if (result == true)
            {
                var errors = new List<string>();
                // LoadFile reports problems through the errors list. The configuration is replaced
                // only when that list stays empty, so a partly bad file changes nothing.
                var locations = XMLHelper.LoadFile<SymLocationList>(dlg.FileName, errors);
                if (errors.Count == 0)
                {
                    UICommon.Configuration.SymLocations = locations;
                    // The old tree is discarded and a new one is built over the imported items, as
                    // the constructor does.
                    TreeContent = new LocationsTreeContent(this, UICommon.Configuration.SymLocations.Items, LocationTreeType.LocationList, dataProvider);
                    // This notifies bindings on TreeViewModel, because that property reads the new
                    // TreeContent. Without it, the view would keep showing the old tree.
                    ViewModel.OnPropertyChanged("TreeViewModel");
                }
                else
                {
                    // The import errors are joined one per line into a single message box.
                    var strBuilder = new System.Text.StringBuilder();
                    foreach (var error in errors)
                    {
                        strBuilder.AppendLine(error);
                    }
                    MessageBox.Show(strBuilder.ToString(), "Import error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Edit is always enabled. ExecuteEdit silently does nothing when the selection is not a
        /// location item.
        /// </summary>
        private void CanExecuteEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void ExecuteEdit(object sender, ExecutedRoutedEventArgs e)
        {
            var locationsItem = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (locationsItem != null)
            {
                var command = new EditLocationCommand(this, locationsItem);
                ProcessCommand(command);
            }
        }

        /// <summary>
        /// CanExecute starts out false, so only a selected location item enables Remove.
        /// </summary>
        private void CanExecuteRemove(object sender, CanExecuteRoutedEventArgs e)
        {
            if (TreeContent.ActiveContent is LibraryLocationsItemContent)
            {
                e.CanExecute = true;
            }
            e.Handled = true;
        }

        private void ExecuteRemove(object sender, ExecutedRoutedEventArgs e)
        {
            var locationsItem = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (locationsItem != null)
            {
                // Only the Location is passed. CommandComplete later uses the same object to find
                // and remove the tree node.
                var command = new RemoveLocationCommand(this, locationsItem.Location);
                ProcessCommand(command);
            }
        }

        private void CanExecutePublish(object sender, CanExecuteRoutedEventArgs e)
        {
            // Publish is enabled only for a selected location item whose type is Development. A
            // library node or any other location type leaves it false.
            e.CanExecute = false;
            var locationsItem = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (locationsItem != null)
            {
                if (locationsItem.Location.LocationType == LocationType.Development)
                {
                    e.CanExecute = true;
                }
            }
            e.Handled = true;
        }

        private void ExecutePublish(object sender, ExecutedRoutedEventArgs e)
        {
            var locationsItem = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (locationsItem != null)
            {
                // Unlike the other command constructors, this one takes the item first and the
                // owner second.
                var command = new PublishLocationCommand(locationsItem, this);
                ProcessCommand(command);
            }
        }

        private void CanExecuteDeleteNode(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete applies only to library or folder nodes in a LocationList tree. Any other
            // node type, tree type or non-node selection disables it.
            var content = TreeContent.ActiveContent as LibraryTreeNodeContent;
            if (content != null)
            {
                bool nodeOkay = content.NodeType == LibraryTreeNodeType.Library || content.NodeType == LibraryTreeNodeType.Folder;
                e.CanExecute = nodeOkay && content.TreeType == LocationTreeType.LocationList;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void ExecuteDeleteNode(object sender, ExecutedRoutedEventArgs e)
        {
            // ExecuteDeleteNode checks only that the selection is a tree node. It relies on
            // CanExecuteDeleteNode having already filtered by node and tree type.
            var content = TreeContent.ActiveContent as LibraryTreeNodeContent;
            if (content != null)
            {
                var command = new DeleteLocationNodeCommand(this, content);
                ProcessCommand(command);
            }
        }

        private void CanExecuteRenameNode(object sender, CanExecuteRoutedEventArgs e)
        {
            // The enabling rule is the same as for delete: only library or folder nodes in a
            // LocationList tree.
            var content = TreeContent.ActiveContent as LibraryTreeNodeContent;
            if (content != null)
            {
                bool nodeOkay = content.NodeType == LibraryTreeNodeType.Library || content.NodeType == LibraryTreeNodeType.Folder;
                e.CanExecute = nodeOkay && content.TreeType == LocationTreeType.LocationList;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void ExecuteRenameNode(object sender, ExecutedRoutedEventArgs e)
        {
            var content = TreeContent.ActiveContent as LibraryTreeNodeContent;
            if (content != null)
            {
                // Rename runs no command. Selecting the node's view model and putting it into
                // editing mode lets the user type the new name in place in the tree.
                if (content.NodeType == LibraryTreeNodeType.Library || content.NodeType == LibraryTreeNodeType.Folder)
                {
                    ((LocationTreeItemViewModel)content.ViewModel).IsSelected = true;
                    ((LocationTreeItemViewModel)content.ViewModel).IsEditing = true;
                }
            }
        }

        private void CanExecuteValidate(object sender, CanExecuteRoutedEventArgs e)
        {
            // Validate is enabled only for a selected location item whose type is not None.
            var content = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (content != null)
            {
                e.CanExecute = content.Location.LocationType != LocationType.None;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void ExecuteValidate(object sender, ExecutedRoutedEventArgs e)
        {
            var content = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (content != null)
            {
                if (content.Location.LocationType != LocationType.None)
                {
                    // References are validated first. The errors are then copied into a list so
                    // they can be counted and walked in one pass.
                    content.Location.ValidateReferences();
                    var errors = content.Location.Errors().ToList();
                    if (errors.Count > 0)
                    {
                        var strBuilder = new System.Text.StringBuilder();
                        foreach (var error in errors)
                        {
                            // A blank line is added after each error to separate the entries in
                            // the message.
                            strBuilder.AppendLine(error);
                            strBuilder.AppendLine();
                        }
                        // Validation results go through UICommon.MessageBox with the data
                        // provider, while import errors use MessageBox.Show directly.
                        UICommon.MessageBox(strBuilder.ToString(), "Validation errors", dataProvider);
                    }
                    else
                    {
                        UICommon.MessageBox("No validation errors were found", "Validation succeeded", dataProvider);
                    }
                }
            }
        }
    }
}
