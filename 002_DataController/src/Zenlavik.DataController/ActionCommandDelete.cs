namespace Zenlavik.DataController
{
  using System.Collections.Generic;
  using System.Linq;
  using Engine;

  //
  // ActionCommandDelete, ActionCommandDeleteOneModule, ActionCommandDeleteSubTree, ActionCommandDeleteLink
  //
  /// <summary>
  /// Base class for commands that delete modules or folders (and any children).
  /// </summary>
  public abstract class ActionCommandDelete : ActionCommandBase, IActionCommandController, IActionCommandContainer
                                                                , IActionCommandDocChanged
  {
    public MemberLink Link;
    public ChangeValidInfo Validation;

    public MemberContainer Owner { get; set; }
    public MemberContainer Container { get { return Link?.Child; } }
    public IContentEditor Controller { get; set; }

    public ActionCommandDelete(ActionCommandType commandType, MemberLink link)
      : base(commandType)
    {
      this.Link = link;
    }

    public virtual IEnumerable<OwnerChanged> GetChangedOwners()
    {
      yield return new OwnerChanged(Owner, IsDocumentChanged);
    }
  }

  //
  // ActionCommandDeleteSubTree
  //
  /// <summary>
  /// Base class, commands that delete modules or folders (which can't be undone on their own)
  /// since they need to delete their children.
  /// </summary>
  public abstract class ActionCommandDeleteSubTree : ActionCommandDelete
  {
    public ActionCommandDeleteSubTree(ActionCommandType actionType, MemberLink link)
      : base(actionType, link)
    {
    }

    /// <summary>
    /// Deletes each child through its own command first, then this node's link.
    /// </summary>
    public override void Execute()
    {
      // test for children
      var children = Controller.Doc.ActiveLinkList.ChildrenOf(Link.Child).ToList();
      if (children.Count > 0)
      {
        // Confirmation is asked only when there are children. A node with no children is deleted
        // without it.
        if (!ValidateDelete())
        {
          Status = ActionCommandStatus.Cancelled;
          return;
        }

        // just delete whole tree
        foreach (MemberLink childLink in children)
        {
          var childDelete = BuildDeleteChildCommand(childLink);
          childDelete.ParentCommand = this;
          Controller.ProcessCommand(childDelete);

          // if command failed, quit processing
          if (childDelete.Status != ActionCommandStatus.Success)
          {
            Status = childDelete.Status;
            return;
          }
        }
      }

      // then delete folder
      Controller.DeleteLink(Link);
      Status = ActionCommandStatus.Success;
    }

    protected IActionCommand BuildDeleteChildCommand(MemberLink link)
    {
      // Only these node types are valid children. Anything else throws rather than being skipped.
      switch (link.Child.Member.ExplorerNodeType)
      {
        case MemberType.DocumentModule:
          return new DeleteDocumentModule(link);

        case MemberType.UnitTest:
        case MemberType.ObjectModule:
          return new ActionCommandDeleteLink(link);

        case MemberType.Folder:
          return new DeleteFolder(link);

        default:
          throw new System.ArgumentException($"Invalid node type {link.Child.Member.ExplorerNodeType}");
      }
    }

    protected abstract bool ValidateDelete();
  }

  /// <summary>
  /// Class that removes the modules from the active document. Will delete all children. For folders use DeleteFolder
  /// but is called when deleting child modules.
  /// </summary>
  public class ActionCommandDeleteLink : ActionCommandDelete
  {
    public ActionCommandDeleteLink(MemberLink link)
      : base(ActionCommandType.DeleteLink, link)
    {
      Link = link;
    }

    public override void Execute()
    {
      // Index removal and Success are reached only after a valid delete.
      Validation = CommandValidator.ValidDelete(Link, true);
      if (Validation.Valid)
      {
        // delete
        switch (Link.Child.Member.ExplorerNodeType)
        {
          case MemberType.UnitTest:
            Controller.DeleteLink(Link);
            break;

          case MemberType.ObjectModule:
            // math modules are part of the build
            Controller.DeleteLink(Link);
            // Only object modules flag a build change. Unit tests are not part of the build.
            IsBuildChanged = true;
            break;

          default:
            throw new System.ArgumentException($"Invalid node type - {Link.Child.Member.ExplorerNodeType}");
        }

        Controller.IndexManager.DeleteFromIndexer(Container);
        Status = ActionCommandStatus.Success;
      }
      else
      {
        // A result that is neither valid nor an error leaves Status unchanged and shows no
        // message.
        if (Validation.Error)
        {
          Status = ActionCommandStatus.Cancelled;
          System.Windows.MessageBox.Show(Validation.Message, "Invalid delete", 
                                         System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }
      }
    }
  }
}
