/*
 * Sets or clears the has-changed flag on a container's member, reached through IHasChanged. The
 * command is built with a NoAction result, so its own IsDocumentChanged is None, and it does not
 * start a new undo group. Setting can fail when the member refuses it, which gives Error status;
 * clearing sets Success unconditionally.
 */
using Pelvetro.Engine;
using System;
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    /// <summary>
    /// Clears or sets the MemberContainer IsDocumentChanged property.
    /// </summary>
    public class ActionCommandHasChanged : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        public HasChangedType ChangedSetting;
        private IHasChanged hasChangedMember => Container.Member as IHasChanged;

        public MemberContainer Owner { get; set; }

        public MemberContainer Container { get; protected set; }

        public IContentEditor Controller { get; set; }

        public ActionCommandHasChanged(MemberContainer hasChangedContainer, HasChangedType changedSetting) : base(ActionCommandType.HasChanged)
        {
            Container = hasChangedContainer;
            ChangedSetting = changedSetting;
            Result = ActionCommandResult.NoAction;
            NewUndoGroup = false;
        }

        public override void Execute()
        {
            switch (ChangedSetting)
            {
                case HasChangedType.None:
                    // None is not a valid request and throws; any unlisted value falls to default
                    // and leaves Status at Pending.
                    throw new ArgumentOutOfRangeException("ChangedSetting");
                case HasChangedType.SetHasChanged:
                    if (hasChangedMember.CanSetHasChanged())
                    {
                        hasChangedMember.HasChanged = true;
                        Status = ActionCommandStatus.Success;
                    }
                    else
                    {
                        Status = ActionCommandStatus.Error;
                    }

                    break;
                case HasChangedType.ClearHasChanged:
                    hasChangedMember.HasChanged = false;
                    Status = ActionCommandStatus.Success;
                    break;
                default:
                    break;

            }
        }

        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            // Yields one null entry rather than an empty sequence, so callers iterating it receive
            // a single null item.
            yield return null;
        }

    }
}
