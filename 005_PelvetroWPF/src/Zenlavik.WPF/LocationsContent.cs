/*
 * Drives the screen that lists library locations. Menu commands are bound to handlers that either
 * build action-command objects and pass them to ProcessCommand, or work directly with file dialogs
 * and the shared UICommon.Configuration.PelvetroLocations list. Finished commands come back
 * through CommandComplete, which updates the tree, the Versions record or shows an error,
 * depending on the command type and status. Each CanExecute handler enables its command from the
 * type and state of TreeContent.ActiveContent. Import replaces both the configured list and
 * TreeContent, moving the existing tree view onto the new content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Zenlavik.Engine;
using Zenlavik.DataController;
using Microsoft.Win32;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Screen content for the location list, layering location-specific commands and
    /// command-completion handling over LocationsContentBase.
    /// </summary>
    public class LocationsContent : LocationsContentBase
    {
        /// <summary>
        /// TreeContent is built over the shared configuration's location items before ViewModel is
        /// created, so it is already set when LocationsViewModel receives this object. Versions is
        /// only taken from the document's settings when the data provider has a document loaded.
        /// </summary>
        public LocationsContent(IDataProvider dataProvider)
            : base(dataProvider)
        {
            TreeContent = new LocationsTreeContent(this, UICommon.Configuration.PelvetroLocations.Items, LocationTreeType.LocationList, dataProvider);
            ViewModel = new LocationsViewModel(this);
            if (dataProvider.Doc != null)
            {
                Versions = this.dataProvider.Doc.Settings.Versions;
            }
        }

        /// <summary>
        /// Receives commands after processing and reacts by command type; types not listed fall
        /// through to the default case and are ignored.
        /// </summary>
        public override void CommandComplete(IActionCommand command)
        {
            switch (command.Command)
            {
                case ActionCommandType.LocationRemove:
                    {
                        // The as-cast yields null when the command object is not a
                        // RemoveLocationCommand, and then nothing is removed.
                        RemoveLocationCommand cmd = command as RemoveLocationCommand;
                        if (cmd != null)
                        {
                            // The tree item is looked up by the command's location; if it is no
                            // longer in the tree, the tree is left unchanged.
                            LibraryLocationsItemViewModel model = TreeContent.FindLocation(cmd.Location);
                            if (model != null)
                            {
                                TreeContent.Items.Remove(model);
                            }
                        }
                        break;
                    }

                case ActionCommandType.NotifySetLocationVersion:
                    {
                        NotifySetLocationVersion cmd = command as NotifySetLocationVersion;
                        if (cmd != null)
                        {
                            // Records the version the command reports for that location key in the
                            // Versions collection taken from the document settings.
                            Versions.Set(cmd.LocationKey, cmd.Version);
                        }
                        break;
                    }
                case ActionCommandType.LocationAddDevelopment:
                case ActionCommandType.LocationAddLocal:
                case ActionCommandType.LocationAddPublic:
                    // On success the whole tree is rebuilt with Setup instead of inserting one
                    // node; a status other than Success or Error produces no visible reaction.
                    if (command.Status == ActionCommandStatus.Success)
                    {
                        TreeContent.Setup();
                    }
                    else if(command.Status==ActionCommandStatus.Error)
                    {
                        MessageBox.Show("An error occurred adding the location", "Error adding location");
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Extends the base bindings. Add, export and import are bound without a CanExecute
        /// handler, so WPF treats them as always enabled; the other commands are gated by their
        /// CanExecute methods.
        /// </summary>
        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commands = base.SetupCommands();

            // library location commands
            commands.Add(new CommandBinding(LocationsCommands.AddLocalLocationCommand, ExecuteAddLocalLocation));
            commands.Add(new CommandBinding(LocationsCommands.AddDevelopmentLocationCommand, ExecuteAddDevelopmentLocation));
            commands.Add(new CommandBinding(LocationsCommands.AddPublicLocationCommand, ExecuteAddPublicLocation));
            commands.Add(new CommandBinding(LocationsCommands.ExportLocationsCommand, ExecuteExportLocations));
            commands.Add(new CommandBinding(LocationsCommands.ImportLocationsCommand, ExecuteImportLocations));

            commands.Add(new CommandBinding(LocationsCommands.EditCommand, ExecuteEdit, CanExecuteEdit));
            commands.Add(new CommandBinding(LocationsCommands.RemoveCommand, ExecuteRemove, CanExecuteRemove));
            commands.Add(new CommandBinding(LocationsCommands.PublishCommand, ExecutePublish, CanExecutePublish));

            // menu stuff
            commands.Add(new CommandBinding(LocationsCommands.DeleteCommand, ExecuteDeleteNode, CanExecuteDeleteNode));
            commands.Add(new CommandBinding(LocationsCommands.RenameCommand, ExecuteRenameNode, CanExecuteRenameNode));

            commands.Add(new CommandBinding(LocationsCommands.ValidateCommand, ExecuteValidate, CanExecuteValidate));
            return commands;
        }

        /// <summary>
        /// The three add handlers only create the command and hand it to ProcessCommand; refreshing
        /// the tree or reporting failure is done by the LocationAdd cases in CommandComplete.
        /// </summary>
        private void ExecuteAddPublicLocation(object sender, ExecutedRoutedEventArgs e)
        {
            AddPublicLocationCommand cmd = new AddPublicLocationCommand(this);
            ProcessCommand(cmd);
        }

        private void ExecuteAddDevelopmentLocation(object sender, ExecutedRoutedEventArgs e)
        {
            AddDevelopmentLocationCommand cmd = new AddDevelopmentLocationCommand(this);
            ProcessCommand(cmd);
        }

        private void ExecuteAddLocalLocation(object sender, ExecutedRoutedEventArgs e)
        {
            AddLocalLocationCommand cmd = new AddLocalLocationCommand(this);
            ProcessCommand(cmd);
        }

        /// <summary>
        /// Writes the configured location list as XML to a file the user picks. A dialog result of
        /// false or null (cancel) writes nothing, and XDocument.Save overwrites an existing file of
        /// the same name.
        /// </summary>
        private void ExecuteExportLocations(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new SaveFileDialog();
            dialog.DefaultExt = ".xml";
            dialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
            dialog.Title = "Export location list";
            dialog.FileName = "LocationListExport";
            dialog.InitialDirectory = NameManager.SymDirectory;
            bool? result = dialog.ShowDialog();
            if (result != null && result.Value == true)
            {
                // The export reads the in-memory configuration list, not the tree, and its ToXml
                // output becomes the document's single root element.
                SymLocationList list = UICommon.Configuration.PelvetroLocations;
                XDocument xml = new XDocument();
                xml.Add(list.ToXml());
                xml.Save(dialog.FileName);
            }
        }

        /// <summary>
        /// Loads a location list from an XML file and, only if loading reported no errors, makes it
        /// the configured list and rebuilds the tree over it.
        /// </summary>
        private void ExecuteImportLocations(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.DefaultExt = ".xml";
            dialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
            dialog.Title = "Import location list";
            dialog.InitialDirectory = NameManager.SymDirectory;
            bool? result = dialog.ShowDialog();
            if (result != null && result.Value == true)
            {
                List<string> errors = new List<string>();
                // LoadFile adds any problems it finds to errors; the loaded list is used only when
                // that collection stays empty, so a failed load leaves the configuration and tree
                // untouched.
                SymLocationList list = XMLHelper.LoadFile<SymLocationList>(dialog.FileName, errors);
                if (errors.Count == 0)
                {
                    UICommon.Configuration.PelvetroLocations = list;
                    // The existing tree view is taken from the old tree content and disconnected
                    // from it before new content is built, then connected to the new content, so
                    // the same on-screen control keeps being used.
                    FrameworkElement treeView = TreeContent.ViewModel.View;
                    TreeContent.ViewModel.Disconnect(treeView);
                    TreeContent = new LocationsTreeContent(this, UICommon.Configuration.PelvetroLocations.Items, LocationTreeType.LocationList, dataProvider);
                    TreeContent.ViewModel.Connect(treeView);
                    // Raises a change for TreeViewModel so bindings on this view model read the
                    // replaced tree content.
                    ViewModel.OnPropertyChanged("TreeViewModel");
                }
                else
                {
                    // Every load error goes on its own line in a single message box with a Stop
                    // icon.
                    StringBuilder b = new StringBuilder();
                    foreach(string err in errors)
                    {
                        b.AppendLine(err);
                    }
                    MessageBox.Show(b.ToString(), "Import error", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
        }

        #region Edit Location Command
        /// <summary>
        /// Edit is always enabled, even when the active item is not a location; ExecuteEdit then
        /// does nothing.
        /// </summary>
        private void CanExecuteEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void ExecuteEdit(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryLocationsItemContent content = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (content != null)
            {
                EditLocationCommand cmd = new EditLocationCommand(this, content);
                ProcessCommand(cmd);
            }
        }
        #endregion

        #region Remove Location Command
        /// <summary>
        /// CanExecute stays at its default of false unless the active tree item is a location item.
        /// </summary>
        private void CanExecuteRemove(object sender, CanExecuteRoutedEventArgs e)
        {
            LibraryLocationsItemContent content = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (content != null)
            {
                e.CanExecute = true;
            }
            e.Handled = true;
        }

        private void ExecuteRemove(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryLocationsItemContent content = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (content != null)
            {
                // The command carries the location itself; CommandComplete later uses that same
                // location to find and remove the matching tree item.
                RemoveLocationCommand cmd = new RemoveLocationCommand(this, content.Location);
                ProcessCommand(cmd);
            }
        }
        #endregion

        #region Publish Command
        /// <summary>
        /// Publishing is offered only for Development locations; any other location type, or a
        /// non-location item, leaves it disabled.
        /// </summary>
        private void CanExecutePublish(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            LibraryLocationsItemContent newItem = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (newItem != null)
            {
                if (newItem.Location.LocationType == LocationType.Development)
                {
                    e.CanExecute = true;
                }
            }
            e.Handled = true;
        }

        private void ExecutePublish(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryLocationsItemContent content = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (content != null)
            {
                PublishLocationCommand cmd = new PublishLocationCommand(content, this);
                ProcessCommand(cmd);
            }
        }
        #endregion

        #region Tree Menu Commands

        #region Delete Node Command
        /// <summary>
        /// Deleting is allowed only for library or folder nodes, and only in the location-list
        /// tree.
        /// </summary>
        private void CanExecuteDeleteNode(object sender, CanExecuteRoutedEventArgs e)
        {
            LibraryTreeNodeContent content = TreeContent.ActiveContent as LibraryTreeNodeContent;
            if (content != null)
            {
                bool isLibraryOrFolder = (content.NodeType == LibraryTreeNodeType.Library || content.NodeType == LibraryTreeNodeType.Folder);
                e.CanExecute = isLibraryOrFolder && content.TreeType == LocationTreeType.LocationList;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void ExecuteDeleteNode(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryTreeNodeContent content = TreeContent.ActiveContent as LibraryTreeNodeContent;
            if (content != null)
            {
                DeleteLocationNodeCommand cmd = new DeleteLocationNodeCommand(this, content);
                ProcessCommand(cmd);
            }
        }
        #endregion

        #region Rename Node Command
        /// <summary>
        /// Renaming has the delete rules plus two more: the node must resolve to a location, and
        /// that location must report EditableNew for the node's version. For example, a folder node
        /// whose GetLocation returns null is never renamable.
        /// </summary>
        private void CanExecuteRenameNode(object sender, CanExecuteRoutedEventArgs e)
        {
            LibraryTreeNodeContent content = TreeContent.ActiveContent as LibraryTreeNodeContent;
            if (content != null)
            {
                bool isLibraryOrFolder = (content.NodeType == LibraryTreeNodeType.Library || content.NodeType == LibraryTreeNodeType.Folder);
                SymLocation location = content.GetLocation();
                e.CanExecute = isLibraryOrFolder && content.TreeType == LocationTreeType.LocationList &&
                               location != null && location.EditableNew(content.Version);
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only the node type is rechecked here; tree type and editability are enforced by
        /// CanExecuteRenameNode disabling the command.
        /// </summary>
        private void ExecuteRenameNode(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryTreeNodeContent content = TreeContent.ActiveContent as LibraryTreeNodeContent;
            if (content != null)
            {
                if (content.NodeType == LibraryTreeNodeType.Library || content.NodeType == LibraryTreeNodeType.Folder)
                {
                    // A direct cast, so a node whose ViewModel is not a LocationTreeItemViewModel
                    // throws InvalidCastException instead of being skipped.
                    LocationTreeItemViewModel vm = (LocationTreeItemViewModel)content.ViewModel;
                    // The node must be selected (in case it wasn't already) before changing edit mode. 
                    // If not setting IsSelected will cause tree to not bind to the OnChange method
                    vm.IsSelected = true;
                    vm.IsEditing = true;
                }
            }
        }
        #endregion
        #endregion

        #region Location Command Menu Commands
        /// <summary>
        /// Validation is enabled for every location type except Public, and disabled when the
        /// active item is not a location.
        /// </summary>
        private void CanExecuteValidate(object sender, CanExecuteRoutedEventArgs e)
        {
            LibraryLocationsItemContent content = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (content != null)
            {
                LocationType type = content.Location.LocationType;
                e.CanExecute = type != LocationType.Public;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Public locations are skipped here too. ValidateReferences runs before Errors is read, so
        /// the listed errors come from this validation pass.
        /// </summary>
        private void ExecuteValidate(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryLocationsItemContent content = TreeContent.ActiveContent as LibraryLocationsItemContent;
            if (content != null)
            {
                LocationType type = content.Location.LocationType;
                if (type != LocationType.Public)
                {
                    content.Location.ValidateReferences();
                    // The errors are copied to a list once, so the count check and the message
                    // text use the same set.
                    List<string> errors = content.Location.Errors().ToList();
                    if (errors.Count > 0)
                    {
                        // Each error is followed by a blank line to separate entries; the report
                        // goes through UICommon.MessageBox with the data provider rather than a
                        // plain MessageBox.
                        StringBuilder b = new StringBuilder();
                        foreach (var err in errors)
                        {
                            b.AppendLine(err);
                            b.AppendLine();
                        }
                        UICommon.MessageBox(b.ToString(), "Validation errors", dataProvider, null);
                    }
                    else
                    {
                        UICommon.MessageBox("No validation errors were found", "Validation succeeded", dataProvider, null);
                    }
                }
            }
        }
        #endregion
    }
}
