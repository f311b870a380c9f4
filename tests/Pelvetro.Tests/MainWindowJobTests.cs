using System.Threading;

namespace Pelvetro.Tests
{
    // The main window's exit: ValidateSaveFile ends the task threads with ThreadedTaskProcessor.Shutdown. The threads stay
    // ended for the tests that follow, which run their queued tasks on their own thread (ThreadedTaskProcessor.Run).
    public class MainWindowJobTests
    {
        // a task that runs until the test releases it, as a build does while the user exits
        private sealed class HeldTask : SymTaskBase
        {
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public bool Ran;

            public HeldTask() : base(new Canceler()) { }

            public override SymTaskType TaskType => SymTaskType.Test;

            public override void Run(SynchronizationContext uiContext)
            {
                Ran = true;
                Started.Set();
                Release.Wait();
            }

            public override void UpdateUIError(object state) { }
        }

        [Fact]
        public void ExitCancelsTheTasksThatWaitForAThread()
        {
            // Three held tasks take every task thread, so the fourth task can only wait in the
            // queue.
            var running = new[] { new HeldTask(), new HeldTask(), new HeldTask() };   // one for each task thread
            foreach (HeldTask task in running)
            {
                task.QueueTask(ThreadedTaskProcessorQueue.Prioritized);
                Assert.True(task.Started.Wait(10000));
            }
            var waiting = new HeldTask();
            // This is released before it is queued, so if it ran it would end at once; Ran tells
            // whether it ran at all.
            waiting.Release.Set();
            waiting.QueueTask(ThreadedTaskProcessorQueue.Standard);

            // Shutdown comes while the fourth task is still waiting. The running tasks are
            // released only afterwards, so their threads end once Shutdown has taken effect.
            ThreadedTaskProcessor.Shutdown();
            foreach (HeldTask task in running)
                task.Release.Set();

            // The waiting task still reaches Completed, though Ran shows it never ran.
            Assert.True(SpinWait.SpinUntil(() => waiting.Status == SymTaskStatus.Completed, 10000));
            Assert.False(waiting.Ran);
        }
    }
}
