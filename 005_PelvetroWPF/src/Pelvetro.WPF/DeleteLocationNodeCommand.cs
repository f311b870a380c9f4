/*
 * Deletes the file or folder behind a node in the location list tree after a Yes/No confirmation.
 * The path is the owning location's EditablePath combined with the node's relative name; the
 * owning location node is found by walking up the tree with GetLocationNode. Library and folder
 * deletions then refresh the location node and ask the controller to reconcile libraries, flagging
 * the build changed if anything was removed or added. Nodes of other types, or from any tree other
 * than LocationList, are left alone and report Cancelled.
 */
using System.IO;
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class DeleteLocationNodeCommand : LocationCommandBase
    {
        /// <summary>
        /// The tree node chosen for deletion; its NodeType and TreeType together select the branch
        /// taken in Execute.
        /// </summary>
        public LibraryTreeNodeContent DeleteNode;

        public DeleteLocationNodeCommand(ContentBase parentContent, LibraryTreeNodeContent deleteNode) : base(ActionCommandType.LocationDeleteNode, parentContent)
        {
            this.DeleteNode = deleteNode;
        }

        public override void Execute()
        {
            LibraryLocationsItemContent locationNode = GetLocationNode(DeleteNode);
            if (DeleteNode.NodeType == LibraryTreeNodeType.Document && DeleteNode.TreeType == LocationTreeType.LocationList)
            {
                string filePath = Path.Combine(locationNode.Location.EditablePath, DeleteNode.RelativeName);
                FileInfo fileInfo = new FileInfo(filePath);
                // A missing file or a No answer deletes nothing, yet the branch still reports
                // Success, and document deletions neither refresh nor reconcile.
                if (fileInfo.Exists)
                {
                    MessageBoxResult res = MessageBox.Show( string.Format("Delete {0}, are you sure?", filePath), "Delete document", MessageBoxButton.YesNo);
                    if (res == MessageBoxResult.Yes)
                    {
                        fileInfo.Delete();
                    }
                }
                Status = ActionCommandStatus.Success;
            }
            else if (DeleteNode.NodeType == LibraryTreeNodeType.Library && DeleteNode.TreeType == LocationTreeType.LocationList)
            {
                string filePath = Path.Combine(locationNode.Location.EditablePath, DeleteNode.RelativeName);
                FileInfo fileInfo = new FileInfo(filePath);
                if (fileInfo.Exists)
                {
                    MessageBoxResult res = MessageBox.Show(string.Format("Delete {0}, are you sure?", filePath), "Delete file", MessageBoxButton.YesNo);
                    if (res == MessageBoxResult.Yes)
                    {
                        fileInfo.Delete();
                    }
                }
                // Refresh and library reconciliation run even when the user answered No or the
                // file was already gone.
                locationNode.Refresh();
                this.Controller.UpdateChangedLibraries(this.RemovedLibraryLinks, this.NewLibraries);
                if (RemovedLibraryLinks.Count > 0 || NewLibraries.Count > 0)
                { this.IsBuildChanged = true; }
                Status = ActionCommandStatus.Success;
            }
            else if (DeleteNode.NodeType == LibraryTreeNodeType.Folder && DeleteNode.TreeType == LocationTreeType.LocationList)
            {
                string path = Path.Combine(locationNode.Location.EditablePath, DeleteNode.RelativeName);
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                if (dirInfo.Exists)
                {
                    MessageBoxResult res = MessageBox.Show(string.Format("Delete {0} - the folder and all of its contents will be deleted, are you sure?", path), "Delete folder", MessageBoxButton.YesNo);
                    if (res == MessageBoxResult.Yes)
                    {
                        // Passing true deletes the directory recursively, with all its files and
                        // subfolders, as the prompt warns.
                        dirInfo.Delete(true);
                    }
                }
                locationNode.Refresh();
                this.Controller.UpdateChangedLibraries(this.RemovedLibraryLinks, this.NewLibraries);
                if (RemovedLibraryLinks.Count > 0 || NewLibraries.Count > 0)
                { this.IsBuildChanged = true; }
                Status = ActionCommandStatus.Success;
            }
            else
            { Status = ActionCommandStatus.Cancelled; }
        }
    }
}
