/*
 * Removes one library reference after checking whether the delete is valid. Execute stops with the
 * result left at NoAction when validation is cancelled, or when the user declines the warning
 * shown for a delete that would cause errors. Otherwise it deletes through the controller,
 * refreshes changed libraries and reports Update with Success status.
 */
using System.Collections.Generic;
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Windows;

namespace Zenlavik.WPF
{
    public class RemoveReference : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        public MemberLink ReferenceLink;
        public ChangeValidInfo Validation;
        public List<MemberLink> RemovedLibraryLinks;

        public IContentEditor Controller { get; set; }

        /// <summary>
        /// Null when no link is set.
        /// </summary>
        public MemberContainer Container
        {
            get
            {
                return ReferenceLink?.Child;
            }
        }

        public MemberContainer Owner { get; set; }

        public RemoveReference(MemberLink link)
            : base(ActionCommandType.DeleteReference)
        {
            Result = ActionCommandResult.NoAction;
            ReferenceLink = link;
        }

        public override void Execute()
        {
            // Set before validation, so it stays true even when the command stops early.
            IsBuildChanged = true;
            Validation = Pelvetro.DataController.CommandValidator.ValidDelete(ReferenceLink, false);
            if (Validation.Cancelled)
            {
                return;
            }
            if (Validation.Error)
            {
                if (MessageBox.Show("Removing this reference will result in errors in the document, are you sure you want to remove this reference?", "Confirm reference remove", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }
            Controller.DeleteReference(ReferenceLink);
            List<MemberLink> newLibraries = new List<MemberLink>();
            // Only the removed links are kept on the command; newly found libraries are collected
            // into a local list and dropped.
            RemovedLibraryLinks = new List<MemberLink>();
            Controller.UpdateChangedLibraries(RemovedLibraryLinks, newLibraries);
            Result = ActionCommandResult.Update;
            Status = ActionCommandStatus.Success;
        }

        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            yield return new OwnerChanged(Owner, IsDocumentChanged); ;
        }
    }
}
