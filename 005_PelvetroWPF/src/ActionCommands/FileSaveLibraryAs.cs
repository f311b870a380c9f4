using Pelvetro.DataController;
using Pelvetro.Engine;
using System.Collections.Generic;

namespace Pelvetro.WPF
{
    public class FileSaveLibraryAs : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        public MemberContainer Owner { get; set; }
        public MemberContainer Container { get; protected set; }
        public override HasChangedType IsDocumentChanged
        { get { return HasChangedType.None; }}
        public IContentEditor Controller { get; set; }

        public FileSaveLibraryAs(MemberContainer libraryContainer) : base(ActionCommandType.FileSaveLibrary)
        {
            this.Container = libraryContainer;
        }

        public override void Execute()
        {
            SaveStatus saveStatus = this.Controller.SaveController.SaveLibraryAs(this.Controller.Doc.ActiveLinkList, this.Container);
            switch (saveStatus)
            {
                case SaveStatus.Success:
                    this.Status = ActionCommandStatus.Success;
                    break;
                case SaveStatus.Error:
                    this.Status = ActionCommandStatus.Error;
                    break;
                default:
                    this.Status = ActionCommandStatus.Cancelled;
                    break;
            }
        }

        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            yield break;
        }
    }
}
