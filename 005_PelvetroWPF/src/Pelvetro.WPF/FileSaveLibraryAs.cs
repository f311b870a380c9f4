/*
 * Saves a library container to a new file through the controller's SaveController and maps the
 * result. Saved becomes Complete, SaveError becomes CompleteError, and any other status, including
 * a cancel, becomes Cancelled. The command never reports a document change.
 */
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
        { get { return HasChangedType.NoChange; }}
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
                case SaveStatus.Saved:
                    this.Status = ActionCommandStatus.Complete;
                    break;
                case SaveStatus.SaveError:
                    this.Status = ActionCommandStatus.CompleteError;
                    break;
                default:
                    this.Status = ActionCommandStatus.Cancelled;
                    break;
            }
        }

        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            // Yields nothing, so no owner is reported as changed.
            yield break;
        }
    }
}
