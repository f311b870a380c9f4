/*
 * Command that has SymExpressionClipboard sort its expression list and then reports Success,
 * leaving Result at NoAction.
 */
namespace Zenlavik.WPF
{
    using Zenlavik.DataController;
    using Zenlavik.Engine;

    public class SortClipboardCommand : ActionCommandBase
    {
        public SortClipboardCommand()
            : base(ActionCommandType.ClipboardSort)
        {
            Result = ActionCommandResult.NoAction;
        }

        public override void Execute()
        {
            SymExpressionClipboard.SortExpressionList();
            Status = ActionCommandStatus.Success;
        }
    }
}
