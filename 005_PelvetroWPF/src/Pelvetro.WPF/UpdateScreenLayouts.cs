/*
 * Defines a command whose only data is its update-screen-layouts type; executing it just sets its
 * status to Success.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class UpdateScreenLayouts : ActionCommandBase
    {
        public UpdateScreenLayouts() : base(ActionCommandType.UpdateScreenLayouts)
        { }

        public override void Execute()
        {
            Status = ActionCommandStatus.Success;
        }
    }
}
