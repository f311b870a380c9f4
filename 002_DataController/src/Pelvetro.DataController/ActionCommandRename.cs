/*
 * Renames a container in two steps. Execute asks the subclass to validate the new name and, only
 * when valid, to perform the rename and return its undo command. An invalid name that carries an
 * error sets Error status and shows a message box. The member subclass checks naming rules for the
 * node type and a list of used names, then renames through the controller.
 */
using Pelvetro.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.DataController
{
    /// <summary>
    /// The base class for an Actioncommand that changes the name of a MemberContainer.
    /// </summary>
    public abstract class ActionCommandRename : ActionCommandContainer
    {
        public string NewName;
        public ChangeValidInfo Validation;

        protected abstract IActionCommand ExecuteRename();
        protected abstract ChangeValidInfo ValidRename();

        public ActionCommandRename()
        {
        }
        public ActionCommandRename(ActionCommandType actionType, string newName) : base(actionType)
        {
            NewName = newName;
        }
        public ActionCommandRename(ActionCommandType actionType, MemberContainer container, string newName) : base(actionType, container)
        {
            NewName = newName;
        }
        public override void Execute()
        {
            Validation = ValidRename();
            if (Validation.Valid)
            {
                // Whatever ExecuteRename returns becomes Undo, so it has to capture the old name
                // before renaming.
                Undo = ExecuteRename();
            }
            else
            {
                if (Validation.Error)
                {
                    Status = ActionCommandStatus.Error;
                    _ = System.Windows.MessageBox.Show(Validation.Message, "Invalid name", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }
    }

    public class ActionCommandRenameMember : ActionCommandRename
    {
        readonly IEnumerable<string> usedNames;
        public bool NewMember;

        public ActionCommandRenameMember(MemberContainer container, string newName, IEnumerable<string> usedNames, bool newMember) : base(ActionCommandType.UpdateMemberName, container, newName)
        {
            NewMember = newMember;
            this.usedNames = usedNames;
        }
        protected override IActionCommand ExecuteRename()
        {

            string oldName = Container.Member.Name;
            Controller.ChangeName(Container, NewName);
            Status = ActionCommandStatus.Success;
            // The undo passes null used names, so reversing skips the uniqueness check. For
            // example, renaming A to B yields a command that renames B back to A.
            return new ActionCommandRenameMember(Container, oldName, null, false) { CommandSource = CommandSource };
        }
        protected override ChangeValidInfo ValidRename()
        {
            ChangeValidInfo valid = new ChangeValidInfo();
            IErrorMessage strError = NameManager.ValidName(NewName, Container.Member.ExplorerNodeType);
            // Uniqueness is checked only when the syntax check passed and a list was supplied, so
            // at most one error is added.
            if (strError == null && usedNames != null && usedNames.Contains(NewName))
            {
                strError = new ErrorMessage(string.Format("Module names must be unique. The name \"{0}\" has already been used", NewName));
            }
            if (strError != null)
            {
                valid.Add(strError);
            }
            return valid;
        }
    }
}
