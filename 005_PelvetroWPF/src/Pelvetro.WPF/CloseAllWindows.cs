/*
 * Defines a command whose only data is its close-all-windows type; executing it just sets its
 * status to Executed.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class CloseAllWindows : ActionCommandBase
    {
        public CloseAllWindows() : base(ActionCommandType.CloseAllWindows)
        { }

        public override void Execute()
        {
            Status = ActionCommandStatus.Executed;
        }
    }
}
