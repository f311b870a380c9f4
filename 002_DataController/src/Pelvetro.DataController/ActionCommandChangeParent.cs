/*
 * Moves a container link to a new parent and display position, as drag and drop does, and records
 * the reverse move as its undo. Execute reads Controller, so Controller has to be assigned first.
 * Execute resolves the new owner and flags a build change when the item leaves a data view or when
 * an object module changes owner. It re-indexes the child only on a real parent change, then
 * rewrites the link in place. GetChangedOwners reports the old owner and, if it differs, the new
 * one.
 */
using Pelvetro.Engine;
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    /// <summary>
    /// Change the parent of any MemberContainer using drag/drop.
    /// </summary>
    public class ActionCommandChangeParent : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        public MemberLink Link;
        public MemberContainer NewOwner;
        public MemberContainer NewParent;
        public MemberContainer OriginalParent;
        public int NewIndex;
        public MemberContainer Owner { get; set; }

        public MemberContainer Container
        {
            get
            {
                return Link?.Child;
            }
        }
        public IContentEditor Controller { get; set; }
        protected List<int> exprNameList;

        public ActionCommandChangeParent(MemberLink link, MemberContainer newParent, int newIndex) : base(ActionCommandType.UpdateChangeParent)
        {
            Link = link;
            NewParent = newParent;
            NewIndex = newIndex;
            // Captured at construction, before Execute overwrites Link.Parent, so the undo can
            // restore it.
            OriginalParent = Link.Parent;
            exprNameList = new List<int>();
        }
        public override void Execute()
        {
            NewOwner = Controller.Doc.ActiveLinkList.Owner(NewParent);
            if (OriginalParent.MemberType == MemberType.DataView)
            {
                IsBuildChanged = true;
            }
            if (Container.MemberType == MemberType.ObjectModule && Controller.Doc.ActiveLinkList.Owner(Container) != NewOwner)
            {
                IsBuildChanged = true;
            }
            // Only a change of parent touches the index; a reorder within the same parent just
            // updates DisplayOrderId.
            if (OriginalParent != NewParent)
            {
                Controller.IndexManager.DeleteFromIndexer(Container);
            }
            int oldIndex = Link.DisplayOrderId;
            Link.Parent = NewParent;
            Link.DisplayOrderId = NewIndex;
            if (OriginalParent != NewParent)
            {
                Controller.IndexManager.AddToIndexer(Link.Child, NewOwner);
            }
            Status = ActionCommandStatus.Success;
            // The undo is created only on the first run, so a later run keeps the original reverse
            // move. For example, moving from parent A at index 3 to B at 0 creates a command that
            // moves back to A at 3.
            if (Undo == null)
            {
                ActionCommandChangeParent cmd = new ActionCommandChangeParent(Link, OriginalParent, oldIndex) { CommandSource = CommandSource };
                IActionCommand icc = cmd;
                Undo = cmd;
            }
        }
        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            yield return new OwnerChanged(Owner, IsDocumentChanged);
            if (NewOwner != Owner)
            {
                yield return new OwnerChanged(NewOwner, IsDocumentChanged);
            }
        }

    }
}
