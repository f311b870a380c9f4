using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class RenameLocationNodeCommand : LocationCommandBase
    {
        private readonly LibraryTreeNodeContent renameNode;
        private readonly string newName;

        public RenameLocationNodeCommand(LibraryTreeNodeContent renameNode, string newName) : base(ActionCommandType.LocationRenameNode, renameNode)
        {
            this.renameNode = renameNode;
            this.newName = newName;
        }

        public override void Execute()
        {
            // No confirmation is asked, and the command always reports success.
            this.renameNode.Rename(this.newName);
            //If renaming a library in the location that is a reference in the current document we have to replace it in the document
            this.Controller.UpdateChangedLibraries(this.RemovedLibraryLinks, this.NewLibraries);
            Status = ActionCommandStatus.Success;
        }
    }
}
