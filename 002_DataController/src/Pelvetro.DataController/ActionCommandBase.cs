using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    /// <summary>
    /// Pelvetro Actions are used to process in input from the user and show the results.
    /// Some Actions will also change the model of the calculator such as adding or deleting a module.
    /// </summary>
    public abstract class ActionCommandBase : IActionCommand
    {
        /// <summary>
        /// Both default to true. ActionCommandHasChanged clears NewUndoGroup so it does not start a
        /// new undo group.
        /// </summary>
        public bool NewUndoGroup { get; set; } = true;
        public bool HasUndo { get; set; } = true;
        /// <summary>
        /// Command, Result and SetHasChanged keep their default values here, so a subclass must set
        /// Result before IsDocumentChanged can report Update.
        /// </summary>
        public ActionCommandBase()
        {
            Processing = ActionCommandProcessing.Execute;
            ParentCommand = null;
            Status = ActionCommandStatus.Pending;
        }
        /// <summary>
        /// This overload alone sets SetHasChanged, and it defaults Result to Update, so the command
        /// counts as a document change unless a subclass changes Result.
        /// </summary>
        public ActionCommandBase(ActionCommandType command)
        {
            Processing = ActionCommandProcessing.Execute;
            Command = command;
            ParentCommand = null;
            Status = ActionCommandStatus.Pending;
            SetHasChanged = true;
            Result = ActionCommandResult.Update;
        }
        /// <summary>
        /// SetHasChanged is left false here.
        /// </summary>
        public ActionCommandBase(ActionCommandType command, IMathCommandSource completedProcessor)
        {
            Processing = ActionCommandProcessing.Execute;
            Command = command;
            CommandSource = completedProcessor;
            ParentCommand = null;
            Status = ActionCommandStatus.Pending;
            Result = ActionCommandResult.Update;
        }
        public ActionCommandProcessing Processing { get; protected set; }
        public ActionCommandType Command { get; protected set; }
        public IActionCommand ParentCommand { get; set; }
        public IMathCommandSource CommandSource { get; set; }
        public IMathCommandSource Module { get; set; }
        public ActionCommandStatus Status { get; protected set; }
        public ActionCommandResult Result { get; protected set; }
        public string ErrorMessage { get; protected set; }
        public IActionCommand Undo { get; protected set; }
        public bool SetHasChanged { get; set; }
        public bool IsBuildChanged { get; protected set; }
        /// <summary>
        /// Some Actions have no affect on the Document (save) such as scrolling and showing details.
        /// </summary>
        public virtual HasChangedType IsDocumentChanged
        {
            get
            {
                // Only an Update result marks the document as changed. Every other result reports
                // None.
                if (Result == ActionCommandResult.Update)
                {
                    return HasChangedType.SetHasChanged;

                }
                return HasChangedType.None;
            }
        }

        /// <summary>
        /// Validations provide better error messages, but also save time since many actions validations require some predictable processing.
        /// A validation is done by the command which causes the contensts of the active data view to be updates which in turn fires of a document update command.
        /// The next call to IsValidated is called by the command processor that processes document update commands and wants to skip the validation if is was
        /// already done (for example delete).
        /// </summary>
        /// <param name="whichAction"></param>
        /// <returns></returns>
        public virtual bool IsValidated(ActionValidateType whichAction)
        {
            // A validation recorded on this command or on any ancestor counts, so a confirmation
            // given once covers the commands it spawns. The walk stops at the first command with
            // no parent.
            if (validations.Contains(whichAction))
            {
                return true;
            }
            return ParentCommand != null && ParentCommand.IsValidated(whichAction);
        }
        public virtual void AddValidation(IActionValidated actionValidate)
        {
            validations.Add(actionValidate);
        }

        protected ValidationList validations = new ValidationList();
        public abstract void Execute();
    }
}
