/*
 * Creates a document module under a parent container, indexes each of its expressions against the
 * new child, and keeps a delete-link command as its undo.
 */
using System.Diagnostics.CodeAnalysis;
using Pelvetro.VisualDisplay;
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class AddDocumentModule : ActionCommandAddContainer
    {
    public string ModuleName;
    public AddDocumentModule(MemberContainer parent, string moduleName)
      : base(ActionCommandType.AddDocumentModule, parent)
      {
      ModuleName = moduleName;
      }

    public override void Execute()
      {
      var document = new DocumentModule(ModuleName, Parent.Member.NamespaceForChildren, Controller.Doc.Settings);
      NewLink = Controller.AddContainer(Parent, document);
      // Owner is looked up only after AddContainer, because the new link's child exists only from
      // that call on.
      Owner = Controller.Doc.ActiveLinkList.Owner(NewLink.Child);
      foreach (var expr in document.Expressions)
        Controller.IndexManager.AddExprToIndexer(expr.MathExpr, NewLink.Child);

      Status = ActionCommandStatus.Success;
      // Undo is assigned only when empty, so running the command again keeps the first undo.
      if (Undo == null)
        Undo = new ActionCommandDeleteLink(NewLink) { CommandSource = CommandSource };
      }
    }
  }
