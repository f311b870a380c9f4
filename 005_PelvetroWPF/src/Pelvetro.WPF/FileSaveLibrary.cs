/*
 * Saves one library container through the controller's SaveController, using the document's active
 * link list. A successful save marks the document change as Inside and completes. A failed save
 * reports CompleteError and leaves the change state at the enum's default value.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Collections.Generic;

namespace Pelvetro.WPF
{
    public class FileSaveLibrary : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        private HasChangedType isDocChanged;
        public override HasChangedType IsDocumentChanged
        { get { return this.isDocChanged; } }
        public MemberContainer Owner { get; set;}
        public MemberContainer Container { get; protected set; }
        public IContentEditor Controller { get; set; }

        public FileSaveLibrary(MemberContainer libraryContainer) : base(ActionCommandType.FileSaveLibrary)
        {
            this.Container = libraryContainer;
        }

        public override void Execute()
        {
            if (this.Controller.SaveController.SaveLibrary(this.Controller.Doc.ActiveLinkList, this.Container))
            {
                this.isDocChanged = HasChangedType.Inside;
                this.Status = ActionCommandStatus.Complete;
            }
            else
            { this.Status = ActionCommandStatus.CompleteError; }
        }

        /// <summary>
        /// Always yields exactly one entry, pairing Owner with the current change state, even when
        /// the save failed.
        /// </summary>
        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            yield return new OwnerChanged(this.Owner, this.IsDocumentChanged);
        }
    }
}
