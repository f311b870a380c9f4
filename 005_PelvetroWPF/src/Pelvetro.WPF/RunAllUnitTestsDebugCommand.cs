/*
 * A command that runs all tests in debug mode, then passes the runner a
 * NotifyRunAllUnitTestsFromRunner through ProcessCommand before setting Success. It uses the same
 * command type as the plain run-all command.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class RunAllUnitTestsDebugCommand : ActionCommandBase
    {
        private readonly UnitTestRunnerContent runnerContent;

        public RunAllUnitTestsDebugCommand(UnitTestRunnerContent runnerContent) : base(ActionCommandType.UnitTestsRunAll)
        {
            this.runnerContent = runnerContent;
        }

        public override void Execute()
        {
            runnerContent.RunAllDebug();

            NotifyRunAllUnitTestsFromRunner notify = new NotifyRunAllUnitTestsFromRunner();
            runnerContent.ProcessCommand(notify);
            Status = ActionCommandStatus.Success;
        }
    }
}
