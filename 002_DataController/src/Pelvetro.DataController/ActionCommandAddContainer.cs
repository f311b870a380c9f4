/*
 * Abstract base for commands that add a container under a parent. It holds the target parent, the
 * controller (null until assigned after construction), the resulting link and an in-place edit
 * flag, and it reports its owner's document-change state.
 */
using Pelvetro.Engine;
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    /// <summary>
    /// The base class for an ActionCommand that adds a MemberContainer in the Explorer.
    /// </summary>
    public abstract class ActionCommandAddContainer : ActionCommandBase, IActionCommandController, IActionCommandDocChanged
    {
        public MemberContainer Parent;
        public IContentEditor Controller { get; set; }
        public MemberLink NewLink;
        public bool InPlaceEdit = true;

        public ActionCommandAddContainer(ActionCommandType command, MemberContainer parent) : base(command)
        {
            Controller = null;
            Parent = parent;
        }
        public MemberContainer Owner { get; set; }
        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            // Yields exactly one entry even when Owner is null; the change type is SetHasChanged
            // when Result is Update.
            yield return new OwnerChanged(Owner, IsDocumentChanged);
        }
    }
}
