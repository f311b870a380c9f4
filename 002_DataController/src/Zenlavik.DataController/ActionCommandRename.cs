namespace Zenlavik.DataController
{
  using System.Collections.Generic;
  using System.Linq;
  using Engine;


  //
  // ActionCommandRename
  //
  /// <summary>
  /// Support for changing the name of the module or the folder. Holds valid
  /// characters, etc. Shows messagebox with error messages.
  /// </summary>
  public abstract class ActionCommandRename : ActionCommandContainer
  {
    public string NewName;
    public ChangeValidInfo Validation;

    public ActionCommandRename() { }

    public ActionCommandRename(ActionCommandType actionType, string newName) : base(actionType)
    {
      NewName = newName;
    }

    public ActionCommandRename(ActionCommandType actionType, MemberContainer container, string newName) : base(actionType, container)
    {
      NewName = newName;
    }

    /// <summary>
    /// Validates first. Only a valid name is applied and given an undo.
    /// </summary>
    public override void Execute()
    {
      Validation = ValidRename();
      if (Validation.Valid == true)
      {
        Undo = ExecuteRename();
      }
      else
      {
        // An invalid result without Error set does nothing: no message is shown and Status is
        // unchanged.
        if (Validation.Error)
        {
          Status = ActionCommandStatus.ErrorEncountered;
          System.Windows.MessageBox.Show(Validation.Message, "Invalid name", 
                                         System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }
      }
    }

    protected abstract IActionCommand ExecuteRename();
    protected abstract ChangeValidInfo ValidRename();
  }

  /// <summary>
  /// Supports changing the name of the folder or module (renaming main module defintion),
  /// and changing the name of any module's variable (ie. new object creation).
  /// For main macro module names, changes the name of the macro, but not the name of the 
  /// math expression in the module.
  /// </summary>
  public class ActionCommandRenameMember : ActionCommandRename
  {
    /// <summary>
    /// May be null, which turns the uniqueness check off.
    /// </summary>
    private readonly IEnumerable<string> usedNames;
    public bool NewMember;

    public ActionCommandRenameMember(MemberContainer container, string newName,
                                     IEnumerable<string> usedNames, bool newMember)
      : base(ActionCommandType.Undo__RedoRenameMember, container, newName)
    {
      NewMember = newMember;
      this.usedNames = usedNames;
    }

    protected override IActionCommand ExecuteRename()
    {
      // Read before ChangeName so the undo can restore it.
      string oldName = Container.Member.Name;
      Controller.ChangeName(Container, NewName);

      Status = ActionCommandStatus.Complete;
      // The undo carries no used-name list, so renaming back to the old name is never blocked by
      // the uniqueness check.
      return new ActionCommandRenameMember(Container, oldName, null, false) { CommandSource = CommandSource };
    }

    protected override ChangeValidInfo ValidRename()
    {
      ChangeValidInfo changeValidInfo = new ChangeValidInfo();

      IErrorMessage errorMessage = NameManager.ValidName(NewName, Container.Member.ExplorerNodeType);
      if (errorMessage == null)
      {
        // Uniqueness is checked only after NameManager accepts the name, so only the first failing
        // check is recorded.
        if (usedNames != null && usedNames.Contains(NewName))
        {
          errorMessage = new ErrorMessage($"Module names must be unique. The name \"{NewName}\" has already been used");
        }
      }

      if (errorMessage != null)
      {
        changeValidInfo.Add(errorMessage);
      }

      return changeValidInfo;
    }
  }
}
