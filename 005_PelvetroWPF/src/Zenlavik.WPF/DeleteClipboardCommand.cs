namespace Zenlavik.WPF
{
    using Zenlavik.DataController;
    using Zenlavik.Engine;

    /// <summary>
    /// This class deletes the clipboard items that were selected.
    /// </summary>
    public class DeleteClipboardCommand : ActionCommandBase
    {
        public DeleteClipboardCommand()
            : base(ActionCommandType.ClipboardDelete)
        {
            // Execute only sets the status, so the result stays NoAction.
            Result = ActionCommandResult.NoAction;
        }

        public override void Execute()
        {
            SymExpressionClipboard.DeleteSelectedExpressionList();
            Status = ActionCommandStatus.Success;
        }
    }
}
