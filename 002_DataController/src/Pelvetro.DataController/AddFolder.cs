/*
 * Adds a named folder under a parent container, gives it the last display slot, indexes it and
 * stores a delete-link command as undo.
 */
using Pelvetro.VisualDisplay;
using Pelvetro.Engine;
using System.Linq;

namespace Pelvetro.DataController
  {
  public class AddFolder : ActionCommandAddContainer
    {
    public string FolderName;

    public AddFolder(MemberContainer parent, string folderName) : base(ActionCommandType.AddFolder, parent)
      {
      FolderName = folderName;
      }

    public override void Execute()
      {
      var folder = new MathFolder(FolderName, Parent.Member.NamespaceForChildren);
      NewLink = Controller.AddContainer(Parent, folder);
      // The order id is the parent's child count minus one; for example, a count of three gives id
      // 2.
      NewLink.DisplayOrderId = Controller.Doc.ActiveLinkList.ChildrenOf(Parent).Count() - 1;
      Controller.IndexManager.AddToIndexer(NewLink.Child, Owner);
      Status = ActionCommandStatus.Success;
      // Unlike in AddDocumentModule, Undo is replaced on every Execute.
      Undo = new ActionCommandDeleteLink(NewLink) { CommandSource = CommandSource };
      }
    }
  }
