/*
 * Creates a new library file from the active tree item. For a location node whose location permits
 * new edits at its version, the file is made with an empty relative name. For a folder node in one
 * of three tree types, the file is made on the owning location node using the folder's relative
 * name. Either success reconciles libraries through the controller and flags the build changed if
 * links were removed or libraries added. Every other case reports Cancelled.
 */
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class NewNodeCommand : LocationCommandBase
    {
        private readonly LocationTreeItemContent activeContent;

        public NewNodeCommand(LocationsContentBase parentContent, LocationTreeItemContent activeContent) : base(ActionCommandType.LocationNewNode, parentContent)
        {
            this.activeContent = activeContent;
        }

        public override void Execute()
        {
            LibraryLocationsItemContent locCont = this.activeContent as LibraryLocationsItemContent;
            if (locCont != null)
            {
                if (locCont.Location.EditableNew(locCont.Version))
                {
                    // An empty relative name is passed here, while the folder branch passes the
                    // folder's RelativeName instead.
                    locCont.MakeNewLibraryFile(string.Empty);
                    this.Controller.UpdateChangedLibraries(this.RemovedLibraryLinks, this.NewLibraries);
                    if (RemovedLibraryLinks.Count > 0 || NewLibraries.Count > 0)
                    { this.IsBuildChanged = true; }
                    this.Status = ActionCommandStatus.Success;
                }
                else
                { this.Status = ActionCommandStatus.Cancelled; }
            }
            else
            {
                LibraryTreeNodeContent treeNode = this.activeContent as LibraryTreeNodeContent;
                if (treeNode != null)
                {
                    if (CanAddLibraryToFolder(treeNode))
                    {
                        // The folder node itself cannot make files, so the owning location node is
                        // found by walking up the tree.
                        LibraryLocationsItemContent newLocationNode = GetLocationNode(treeNode);
                        newLocationNode.MakeNewLibraryFile(treeNode.RelativeName);
                        this.Controller.UpdateChangedLibraries(this.RemovedLibraryLinks, this.NewLibraries);
                        if (RemovedLibraryLinks.Count > 0 || NewLibraries.Count > 0)
                        { this.IsBuildChanged = true; }
                        Status = ActionCommandStatus.Success;
                    }
                    else
                    { Status = ActionCommandStatus.Cancelled; }
                }
                else
                { Status = ActionCommandStatus.Cancelled; }
            }
        }

        /// <summary>
        /// Returns true only for Folder nodes in the EditReferences, LocationList or
        /// EditReferencesLibrary trees; documents, libraries and other trees are refused.
        /// </summary>
        private static bool CanAddLibraryToFolder(LibraryTreeNodeContent newLibNode)
        {
            if (newLibNode.NodeType == LibraryTreeNodeType.Folder)
            {
                if (newLibNode.TreeType == LocationTreeType.EditReferences || newLibNode.TreeType == LocationTreeType.LocationList || newLibNode.TreeType == LocationTreeType.EditReferencesLibrary)
                { return true; }
            }
            return false;
        }
    }
}
