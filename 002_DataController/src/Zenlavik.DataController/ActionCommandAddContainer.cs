namespace Zenlavik.DataController
{
  using System.Collections.Generic;
  using Engine;


  //
  // ActionCommandAddContainer
  //
  /// <summary>
  /// Base class for adding a container (inherited by folder and module).
  /// </summary>
  public abstract class ActionCommandAddContainer : ActionCommandBase, IActionCommandController
                                            , IActionCommandDocChanged
  {
    public MemberContainer Parent;   // (where to add)
    public MemberContainer Owner { get; set; } // (what controls the active doc)
    public MemberLink NewLink;
    public IContentEditor Controller { get; set; }
    public bool InPlaceEdit = true;

    /// <summary>
    /// Controller starts null and has to be assigned before Execute in subclasses that use it, such
    /// as AddFolder.
    /// </summary>
    public ActionCommandAddContainer(ActionCommandType command, MemberContainer parent)
      : base(command)
    {
      this.Controller = null;
      Parent = parent;
    }

    /// <summary>
    /// Always yields exactly one entry, even when Owner is null. ActionCommandContainer skips a
    /// null owner instead.
    /// </summary>
    public virtual IEnumerable<OwnerChanged> GetChangedOwners()
    {
      yield return new OwnerChanged(Owner, IsDocumentChanged);
    }
  }
}
