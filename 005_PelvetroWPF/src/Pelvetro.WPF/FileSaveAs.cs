/*
 * Runs Save As through the controller's SaveController and maps the SaveStatus onto the command
 * status. On Saved, the root member adopts the document's new FileInfo, and the containers the
 * save controller reports as changed are copied. The window title is then reset for the new file,
 * and the status becomes Complete.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System.Linq;

namespace Pelvetro.WPF
{
    public class FileSaveAs : FileSaveBase
    {
        public FileSaveAs(MemberContainer container)
            : base(ActionCommandType.FileSaveAs, container)
        {
        }

        public override void Execute()
        {
            SaveController saveController = this.Controller.SaveController;
            SaveStatus saveStatus = saveController.SaveAs();
            switch (saveStatus)
            {
                case SaveStatus.Saved:
                    RootMember rootMember = this.Container.Member as RootMember;
                    if (rootMember != null)
                    { rootMember.FileInfo = this.Controller.Doc.FileInfo; }
                    // ToList copies the changed containers into a new list at this point,
                    // independent of later changes to the save controller's collection.
                    this.changedContainers = saveController.Changed.ToList();
                    this.isDocChanged = HasChangedType.Inside;
                    this.Controller.FormManager.SetTitle(this.Controller.Doc.FileInfo, false);
                    this.Status = ActionCommandStatus.Complete;
                    break;
                case SaveStatus.Cancelled:
                    this.Status = ActionCommandStatus.Cancelled;
                    break;
                case SaveStatus.SaveError:
                    this.Status = ActionCommandStatus.CompleteError;
                    break;
            }
        }
    }
}
