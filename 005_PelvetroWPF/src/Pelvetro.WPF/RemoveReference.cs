/*
 * Removes a library reference from the document after checking what depends on it. A cancelled
 * validation stops silently, and a validation error asks the user to confirm. Otherwise the
 * reference is deleted, the changed library links are collected into RemovedLibraryLinks and the
 * result becomes ItemRemoved.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class RemoveReference : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        public IContentEditor Controller { get; set; }

        public MemberLink ReferenceLink;
        
        public ChangeValidInfo Validation;
        public List<MemberLink> RemovedLibraryLinks;

        /// <summary>
        /// Null when ReferenceLink is null.
        /// </summary>
        public MemberContainer Container => ReferenceLink?.Child;
        public MemberContainer Owner { get; set; }

        public RemoveReference(MemberLink link) : base(ActionCommandType.RemoveReference)
        {
            // NoChange stays the result when Execute returns early, so callers can tell nothing
            // was removed.
            Result = ActionCommandResult.NoChange;
            ReferenceLink = link;
        }

        public override void Execute()
        {
            IsBuildChanged = true;

            // check for references
            Validation = CommandValidator.ValidDelete(ReferenceLink);
            if (Validation.Cancelled)
                return;

            if (Validation.Error && MessageBox.Show("Removing this reference will result in errors in the document, are you sure you want to remove this reference?",
                "Confirm reference remove", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            Controller.DeleteReference(ReferenceLink);

            // update the links to the referenced libraries
            List<MemberLink> addedLinks = new List<MemberLink>();
            RemovedLibraryLinks = new List<MemberLink>();
            // Library links added in the same update are gathered into a local list that is then
            // discarded.
            Controller.UpdateChangedLibraries(RemovedLibraryLinks, addedLinks);

            Result = ActionCommandResult.ItemRemoved;
            Status = ActionCommandStatus.Complete;
        }

        /// <summary>
        /// Yields one entry, for Owner, together with whether the document changed.
        /// </summary>
        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            yield return new OwnerChanged(Owner, IsDocumentChanged);
        }
    }
}
