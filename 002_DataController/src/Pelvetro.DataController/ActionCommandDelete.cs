/*
 * Deletes an Explorer link after validating it. The base holds the link, owner, controller and
 * validation result, and the Delete-key subclass handles expression and module nodes. A valid
 * delete removes the link through the controller, drops the container from the index and sets
 * Complete. Module deletes also flag a build change. An invalid result that carries an error sets
 * Error status and shows a message box.
 */
using Pelvetro.Engine;
using System;
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    /// <summary>
    /// The base class for an ActionCommand command that deletes a MemberContainer.
    /// </summary>
    public abstract class ActionCommandDelete : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        public MemberLink Link;
        public MemberContainer Owner { get; set; }

        public MemberContainer Container
        {
            get
            {
                return Link?.Child;
            }
        }
        public IContentEditor Controller { get; set; }
        public ChangeValidInfo Validation;
        public ActionCommandDelete(ActionCommandType commandType, MemberLink link) : base(commandType)
        {
            Link = link;
        }
        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            yield return new OwnerChanged(Owner, IsDocumentChanged);
        }
    }

    /// <summary>
    /// The ActionCommand for the Delete key while ExplorerControlFocused.
    /// </summary>
    public class ActionCommandDeleteLink : ActionCommandDelete
    {
        public ActionCommandDeleteLink(MemberLink link) : base(ActionCommandType.DeleteLink, link)
        {
            Link = link;
        }
        public override void Execute()
        {
            Validation = CommandValidator.ValidDelete(Link, true);
            if (Validation.Valid)
            {
                // Any node type other than expression or module throws, even though validation
                // passed.
                switch (Link.Child.Member.ExplorerNodeType)
                {
                    case MemberType.Expression:
                        Controller.DeleteLink(Link);

                        break;
                    case MemberType.Module:
                        Controller.DeleteLink(Link);
                        IsBuildChanged = true;
                        break;
                    default:
                        throw new ArgumentException(string.Format("Invalid node type - {0}", Link.Child.Member.ExplorerNodeType));
                }
                Controller.IndexManager.DeleteFromIndexer(Container);
                Status = ActionCommandStatus.Complete;
            }
            else
            {
                // An invalid result without the error flag leaves Status at Pending and shows
                // nothing, so the delete is skipped quietly.
                if (Validation.Error)
                {
                    Status = ActionCommandStatus.Error;
                    _ = System.Windows.MessageBox.Show(Validation.Message, "Invalid delete", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

                }
            }
        }
    }
}
