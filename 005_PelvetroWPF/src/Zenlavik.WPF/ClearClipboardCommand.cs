/*
 * Command that empties the expression clipboard by calling
 * SymExpressionClipboard.ClearExpressionList and then reports Success.
 */
namespace Zenlavik.WPF
{
    using Zenlavik.DataController;
    using Zenlavik.Engine;

    /// <summary>
    /// This class clears the clipboard items.
    /// </summary>
    public class ClearClipboardCommand : ActionCommandBase
    {
        public ClearClipboardCommand()
            : base(ActionCommandType.ClipboardClear)
        {
            // Result is NoAction from construction, so only Status changes when Execute runs.
            Result = ActionCommandResult.NoAction;
        }

        public override void Execute()
        {
            SymExpressionClipboard.ClearExpressionList();
            Status = ActionCommandStatus.Success;
        }
    }
}
