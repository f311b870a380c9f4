/*
 * Commands that run all unit tests through a runner content. The debug variant also sends the
 * runner a notification after the run. Neither command sets an undo.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
   public class RunAllUnitTestsCommand : ActionCommandBase
   {
      readonly UnitTestRunnerContent runnerContent;

      public RunAllUnitTestsCommand(UnitTestRunnerContent runnerContent) : base(ActionCommandType.RunUnitTests)
      {
         this.runnerContent = runnerContent;
      }

      public override void Execute() 
      {
         runnerContent.RunAll();
         Status = ActionCommandStatus.Complete;
      }
   }

   public class RunAllUnitTestsDebugCommand : ActionCommandBase
   {
      readonly UnitTestRunnerContent runnerContent;

      public RunAllUnitTestsDebugCommand(UnitTestRunnerContent runnerContent) : base(ActionCommandType.RunUnitTests)
      {
         this.runnerContent = runnerContent;
      }

      public override void Execute()
      {
         // Runs first, so the notification goes out only after RunAllDebug returns.
         runnerContent.RunAllDebug();

         NotifyRunAllUnitTestsFromRunner notify = new NotifyRunAllUnitTestsFromRunner();
         // The same runner content that ran the tests processes the notification.
         runnerContent.ProcessCommand(notify);

         Status = ActionCommandStatus.Complete;
      }
   }
}
