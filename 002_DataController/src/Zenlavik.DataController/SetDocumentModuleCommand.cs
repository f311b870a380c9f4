/*
 * Commands that add and delete document modules. The add command creates a module under the parent
 * container, links it through the controller, registers every module expression with the index
 * manager, and prepares a delete-link command as its undo. The delete command asks the user once
 * before a module and its child modules are removed, and it records the confirmation so that later
 * checks pass without asking again.
 */
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System.Windows;


namespace Zenlavik.DataController
{
    // Add a module at the specified index.
    // It is always added at the end of the list of children.
    public class AddDocumentModule : ActionCommandAddContainer
    {
        public string ModuleName;

        public AddDocumentModule(MemberContainer parent, string moduleName)
            : base(ActionCommandType.ADDDOCUMENTMODULE, parent)
        {
            ModuleName = moduleName;
        }

        public override void Execute()
        {
            // The module takes its namespace from the parent member's namespace for children, and
            // it uses the document settings.
            var docModule = new DocumentModule(ModuleName, Parent.Member.NamespaceForChildren, Controller.Doc.Settings);

            NewLink = Controller.AddContainer(Parent, docModule);
            // `Owner` is looked up after the link is added, because it is resolved from the new
            // child in the active link list.
            Owner = Controller.Doc.ActiveLinkList.Owner(NewLink.Child);

            // Each expression of the new module is registered against the new child, so it can be
            // found through the index manager.
            foreach (var expr in docModule.Expressions)
            {
                Controller.IndexManager.AddExprToIndexer(expr.MathExpr, NewLink.Child);
            }
            Status = ActionCommandStatus.DONE;

            // The undo is created only on the first `Execute`, so running the command again keeps
            // the original delete-link undo.
            if (Undo == null)
                Undo = new ActionCommandDeleteLink(NewLink)
                { CommandSource = CommandSource };
        }
    }

    public class DeleteDocumentModule : ActionCommandDeleteSubTree
    {
        public DeleteDocumentModule(MemberLink link)
            : base(ActionCommandType.DELETEDOCUMENTMODULE, link)
        { }

        protected override bool ValidateDelete()
        {
            // A confirmation that was already recorded skips the dialog, so the user is asked at
            // most once per command.
            if (IsValidated(ActionValidateType.DELETESUBTREE))
                return true;

            if (MessageBox.Show(string.Format("The document module \"{0}\" will be deleted along with all of its child modules", Link.Child.Member.Name),
                                "Delete document module",
                                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // OK records the confirmation for `DELETESUBTREE`, and Cancel returns false
                // without recording anything.
                AddValidation(new ActionValidated(ActionValidateType.DELETESUBTREE));
                return true;
            }
            return false;
        }
    }
}
