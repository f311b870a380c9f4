/*
 * Defines a command whose only data is its refresh-all-windows type; executing it just sets its
 * status to Executed.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class RefreshAllWindows : ActionCommandBase
    {
        public RefreshAllWindows() : base(ActionCommandType.RefreshAllWindows)
        { }

        public override void Execute()
        {
            Status = ActionCommandStatus.Executed;
        }
    }
}
