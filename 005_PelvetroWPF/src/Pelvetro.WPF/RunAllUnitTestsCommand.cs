/*
 * A command that runs every test through the given runner content and sets Success once RunAll
 * returns. If RunAll throws, the exception propagates before the status is set.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class RunAllUnitTestsCommand : ActionCommandBase
    {
        private readonly UnitTestRunnerContent runnerContent;

        public RunAllUnitTestsCommand(UnitTestRunnerContent runnerContent) : base(ActionCommandType.UnitTestsRunAll)
        {
            this.runnerContent = runnerContent;
        }

        public override void Execute()
        {
            runnerContent.RunAll();
            Status = ActionCommandStatus.Success;
        }
    }
}
