namespace Zenlavik.DataController
{
  using Engine;

  /// <summary>
  /// Holds the state shared by all commands. Status, Result and Undo are set by the command itself,
  /// and validations are looked up through the ParentCommand chain.
  /// </summary>
  public abstract class ActionCommandBase : IActionCommand
  {
    public bool NewUndoGroup { get; set; } = true;
    public bool HasUndo { get; set; } = true;
    public abstract void Execute();
    protected ValidationList validations = new ValidationList();

    /// <summary>
    /// Leaves Command, Result and SetHasChanged at their default values.
    /// </summary>
    public ActionCommandBase()
    {
      Processing = ActionCommandProcessing.CommandHandler;
      ParentCommand = null;
      Status = ActionCommandStatus.NotStarted;
    }

    public ActionCommandBase(ActionCommandType command)
    {
      Processing = ActionCommandProcessing.CommandHandler;
      this.Command = command;
      ParentCommand = null;
      Status = ActionCommandStatus.NotStarted;
      SetHasChanged = true;
      Result = ActionCommandResult.HasCommandResult;
    }

    /// <summary>
    /// Unlike the single-argument constructor, this one leaves SetHasChanged false.
    /// </summary>
    public ActionCommandBase(ActionCommandType command, IMathCommandSource completedProcessor)
    {
      Processing = ActionCommandProcessing.CommandHandler;
      Command = command;
      CommandSource = completedProcessor;
      ParentCommand = null;
      Status = ActionCommandStatus.NotStarted;
      Result = ActionCommandResult.HasCommandResult;
    }

    // dynamic cared by command creator
    public ActionCommandProcessing Processing { get; protected set; }
    public ActionCommandType Command { get; protected set; }

    // used by executor: owner provides answers in stages, Projects result is processed and replaced
    // by owners until base result is filled.
    public IActionCommand ParentCommand { get; set; }
    public IMathCommandSource CommandSource { get; set; }  // support for unit test commands
    public IMathCommandSource Module { get; set; }         // module responsible for building complete command

    // set by command after execution
    public ActionCommandStatus Status { get; protected set; }
    public ActionCommandResult Result { get; protected set; }
    public string ErrorMessage { get; protected set; }
    public IActionCommand Undo { get; protected set; }
    public bool SetHasChanged { get; set; }
    public bool IsBuildChanged { get; protected set; }

    /// <summary>
    /// Reports Changed only when the command produces a result. Commands that set NoCommandResult
    /// report None.
    /// </summary>
    public virtual HasChangedType IsDocumentChanged
    {
      get { return (Result == ActionCommandResult.HasCommandResult) ? HasChangedType.Changed : HasChangedType.None; }
    }

    // support for validate decisions from preceding commands or owner
    public virtual bool IsValidated(ActionValidateType whichAction)
    {
      if (validations.Contains(whichAction)) return true;
      // Falls back through the ParentCommand chain, so a confirmation recorded on an earlier
      // command also covers the commands that follow it. With no parent the answer is false.
      return ParentCommand == null ? false : ParentCommand.IsValidated(whichAction);
    }

    public virtual void AddValidation(IActionValidated actionValidate)
    {
      validations.Add(actionValidate);
    }
  }
}
