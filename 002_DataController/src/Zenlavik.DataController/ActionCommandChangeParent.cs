namespace Zenlavik.DataController
{
  using System.Collections.Generic;
  using Engine;

  /// <summary>
  /// Action Command used to move modules from one folder to another on or between Books.
  /// Only the math inside modules are included in the builds, with names being unique.
  /// </summary>
  public class ActionCommandChangeParent : ActionCommandBase, IActionCommandController
                                         , IActionCommandContainer, IActionCommandDocChanged
  {
    protected List<int>    exprNameList;
    
    public MemberLink      Link;
    public MemberContainer NewOwner;
    public MemberContainer NewParent;
    public int             NewIndex;
    public MemberContainer OriginalParent;
    public MemberContainer Owner { get; set; }
    public MemberContainer Container { get { return Link?.Child; } }
    public IContentEditor Controller { get; set; }

    /// <declarations>
    /// constructors
    /// </declarations>
    public ActionCommandChangeParent(MemberLink link, MemberContainer newParent, int newIndex)
      : base(ActionCommandType.ModuleRelocated)
    {
      this.Link = link;
      this.NewParent = newParent;
      NewIndex = newIndex;
      // Captured before Execute moves the link, so the undo can point back here.
      this.OriginalParent = Link.Parent;

      this.exprNameList = new List<int>();
    }

    /// <declarations>
    /// ActionCommandChangeParent overrides
    /// </declarations>
    public override void Execute()
    {
      // Owner of the destination, used for the build check and for re-indexing below.
      NewOwner = Controller.Doc.ActiveLinkList.Owner(NewParent);

      // if module's original parent is a book
      if (OriginalParent.MemberType == MemberType.Book)
      {
        IsBuildChanged = true;
      }

      if (Container.MemberType == MemberType.Module)
      {
        // and is moved to book
        if (Controller.Doc.ActiveLinkList.Owner(Container) != NewOwner)
        {
          IsBuildChanged = true;
        }
      }

      // delete from index if changing folders
      if (OriginalParent != NewParent)
      {
        // The container leaves the index before the parent changes and is re-added afterwards
        // under the new owner. A move within one folder only reorders.
        Controller.IndexManager.DeleteFromIndexer(Container);
      }

      // remember order for undo
      int oldIndex = Link.DisplayOrderId;

      // change parent
      Link.Parent = NewParent;
      Link.DisplayOrderId = NewIndex;

      // if new parent
      if (OriginalParent != NewParent)
      {
        Controller.IndexManager.AddToIndexer(Link.Child, NewOwner);
      }

      Status = ActionCommandStatus.Complete;

      // prep undo
      if (Undo == null)
      {
        Undo = new ActionCommandChangeParent(Link, OriginalParent, oldIndex) { CommandSource = CommandSource };
      }
    }

    public virtual IEnumerable<OwnerChanged> GetChangedOwners()
    {
      yield return new OwnerChanged(Owner, IsDocumentChanged); 
      // The destination owner is reported only when it differs, so one owner is never listed
      // twice.
      if (NewOwner != Owner)
      {
        yield return new OwnerChanged(NewOwner, IsDocumentChanged);
      }
    }
  }
}
