namespace Zenlavik.WPF
{
    using Zenlavik.DataController;
    using Zenlavik.Engine;

    public class SortClipboardCommand : ActionCommandBase
    {
        public SortClipboardCommand()
            : base(ActionCommandType.SortClipboard)
        {
            Result = ActionCommandResult.None;
        }

        public override void Execute()
        {
            SymExpressionClipboard.SortExpressionList();
            Status = ActionCommandStatus.CommandSuccessful;
        }
    }
}
