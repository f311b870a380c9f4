/*
 * Creates a folder under Parent, links it into the active document, indexes it under Owner and
 * prepares an undo that deletes the new link.
 */
namespace Zenlavik.DataController
{
  using System.Linq;
  using Engine;


  // message objects
  public class AddFolder : ActionCommandAddContainer
  {
    public string    FolderName;

    public AddFolder(MemberContainer parent, string folderName)
      : base(ActionCommandType.AddFolder, parent)
    {
      FolderName = folderName;
    }

    public override void Execute()
    {
      // create new folder
      MathFolder newFolder = new MathFolder(FolderName, Parent.Member.NamespaceForChildren);

      // create container and link for Math folder
      NewLink = Controller.AddContainer(Parent, newFolder);
      // The order is the child count minus one: if the list already includes the new link, four
      // children gives 3, which places the folder last.
      NewLink.DisplayOrderId = Controller.Doc.ActiveLinkList.ChildrenOf(Parent).Count() - 1; 
      Controller.IndexManager.AddToIndexer(NewLink.Child, Owner);
      Status = ActionCommandStatus.Complete;

      Undo = new ActionCommandDeleteLink(NewLink) { CommandSource = CommandSource };
    }
  }
}
