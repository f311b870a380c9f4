/*
 * Backs the Edit References dialog on top of LocationsContentBase. The constructor copies the
 * document's selected versions into a separate list, picks the tree type and builds the location
 * tree with the current references checked. While the dialog is open, NotifySetLocationVersion
 * updates that copy and AddRef toggles a library. On OK, each included library becomes a
 * LibraryIdentifier resolved against the copied versions and is stored in UpdatedReferences. The
 * dialog then closes with DialogResult true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The Edit References dialog of a document's (or a library's) references: the libraries of the locations,
    /// the referenced ones checked. On OK, UpdatedReferences holds the libraries to reference, for EditReferencesCmd.
    /// </summary>
    public class EditReferencesContent : LocationsContentBase
    {
        public HashSet<LibraryIdentifier> UpdatedReferences { get; private set; } = new HashSet<LibraryIdentifier>();

        public EditReferencesContent(ExplorerTreeItemContent referencesRoot, IDataProvider dataProvider)
            : base(dataProvider)
        {
            // the versions chosen in the dialog apply only when it is accepted
            Versions = new LocationVersionList();
            LocationVersionList documentVersions = dataProvider.Doc.Settings.Versions;
            foreach (string locationKey in documentVersions.Keys)
                Versions.Set(locationKey, documentVersions.Get(locationKey).SelectedVersion);

            // The references of the objects root get the EditReferences tree. References anywhere
            // else get the library variant, and so does a root whose parent is not an
            // ExplorerTreeItemContent.
            LocationTreeType treeType = referencesRoot.ParentContent is ExplorerTreeItemContent parentContent
                && parentContent.Container.MemberType == MemberType.ObjectsRoot
                ? LocationTreeType.EditReferences
                : LocationTreeType.EditReferencesLibrary;
            TreeContent = new LocationsTreeContent(this, UICommon.Configuration.PelvetroLocations.Items, treeType, dataProvider);
            // Libraries already referenced start out included (checked).
            TreeContent.SetIncluded(GetReferenceKeys(referencesRoot));
            ViewModel = new LocationsViewModel(this);
        }

        private static HashSet<LibraryKey> GetReferenceKeys(ExplorerTreeItemContent referencesRoot)
        {
            HashSet<LibraryKey> result = new HashSet<LibraryKey>();
            foreach (var itemViewModel in referencesRoot.Items)
            {
                // Items that are not explorer tree items, or whose member is not a MathReference,
                // are skipped. Duplicate library ids collapse in the set.
                if (itemViewModel.Content is ExplorerTreeItemContent content && content.Container.Member is MathReference reference)
                    result.Add(reference.LibraryId);
            }
            return result;
        }

        public override void CommandComplete(IActionCommand command)
        {
            // The version is recorded before the base class handles the same command.
            if (command is NotifySetLocationVersion setVersion)
                Versions.Set(setVersion.LocationKey, setVersion.Version);
            base.CommandComplete(command);
        }

        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commands = base.SetupCommands();
            commands.Add(new CommandBinding(LocationsCommands.AddRefCommand, ExecuteAddRef, CanExecuteAddRef));
            commands.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
            return commands;
        }

        private void CanExecuteAddRef(object sender, CanExecuteRoutedEventArgs e)
        {
            // AddRef is enabled only on Library and Plugin nodes; any other node type, or no
            // active node, disables it.
            e.CanExecute = TreeContent.ActiveContent is LibraryTreeNodeContent nodeContent
                && (nodeContent.NodeType == LibraryTreeNodeType.Library || nodeContent.NodeType == LibraryTreeNodeType.Plugin);
            e.Handled = true;
        }

        /// <summary>
        /// Adds the selected library to the references, or removes it.
        /// </summary>
        private void ExecuteAddRef(object sender, ExecutedRoutedEventArgs e)
        {
            if (TreeContent.ActiveContent is LibraryTreeNodeContent nodeContent)
            {
                nodeContent.ExecuteToggleIncluded();
                // Refreshes the context menu for the node that was just toggled.
                EditReferencesLibraryContextMenu.Update(nodeContent);
            }
            e.Handled = true;
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            // A fresh set is built on every OK, so nothing from an earlier run is kept.
            UpdatedReferences = new HashSet<LibraryIdentifier>();
            foreach (LibraryTreeNodeContent nodeContent in TreeContent.IncludedLibraries())
            {
                SymLocation location = nodeContent.GetLocation();
                // Included nodes with no location are skipped and add no reference.
                if (location != null)
                {
                    // The key combines the location's address, the node's relative name and Plugin
                    // or Regular by node type. For example, a Plugin node builds a key of type
                    // LibraryKeyType.Plugin.
                    LibraryKey libraryKey = new LibraryKey(location.LocationUri, nodeContent.RelativeName, nodeContent.NodeType == LibraryTreeNodeType.Plugin ? LibraryKeyType.Plugin : LibraryKeyType.Regular);
                    UpdatedReferences.Add(MathCommon.Configuration.GetLibraryIdentifier(libraryKey, Versions));
                }
            }

            // DialogResult is set only when the view is a Window; in WPF, setting it closes a
            // window opened with ShowDialog.
            if (View is Window view)
                view.DialogResult = true;
            e.Handled = true;
        }
    }
}
