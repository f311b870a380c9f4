/*
 * Abstract base for commands that act on one container, carrying the container, its owner and the
 * editor controller. It also holds a small record that pairs an owner with the kind of change made
 * to it. GetChangedOwners is how a command reports which owners were affected.
 */
using Pelvetro.Engine;
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    /// <summary>
    /// The base class for all action commands that relates to a MemberContainer.
    /// </summary>
    public abstract class ActionCommandContainer : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        public MemberContainer Owner { get; set; }

        public MemberContainer Container { get; set; }

        public IContentEditor Controller { get; set; }

        public ActionCommandContainer()
        {
        }

        public ActionCommandContainer(ActionCommandType command) : base(command)
        {
            Controller = null;
        }

        public ActionCommandContainer(ActionCommandType command, MemberContainer container) : base(command)
        {
            Controller = null;
            Container = container;
        }
        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            // A command with no owner yields an empty sequence, so no owner is reported as
            // changed.
            if (Owner == null)
            {
                yield break;
            }
            else
            {
                yield return new OwnerChanged(Owner, IsDocumentChanged);
            }
        }

    }
    public class OwnerChanged
    {
        public HasChangedType ChangeType { get; private set; }
        public MemberContainer Owner { get; private set; }
        /// <summary>
        /// Both values are set only here and cannot change afterwards.
        /// </summary>
        public OwnerChanged(MemberContainer owner, HasChangedType changeType)
        {
            Owner = owner;
            ChangeType = changeType;
        }
    }
}
