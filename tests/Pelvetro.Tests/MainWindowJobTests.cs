using System.Reflection;
using System.Threading;

namespace Pelvetro.Tests
{
    // The main window's exit: ValidateSaveFile ends the task threads with ThreadedTaskProcessor.Shutdown.
    public class MainWindowJobTests
    {
        // a task that runs until the test releases it, as a build does while the user exits
        private sealed class BlockingTask : SymTaskBase
        {
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public bool RanOnBackgroundThread;

            public BlockingTask() : base(new Canceler()) { }

            public override SymTaskType TaskType => SymTaskType.Test;

            public override void Run(SynchronizationContext uiContext)
            {
                RanOnBackgroundThread = Thread.CurrentThread.IsBackground;
                Started.Set();
                Release.Wait();
            }

            public override void UpdateUIError(object state) { }
        }

        [Fact]
        public void ExitEndsTheTaskThreadsWhileATaskRuns()
        {
            var task = new BlockingTask();
            task.QueueTask(ThreadedTaskProcessorQueue.Prioritized);
            Assert.True(task.Started.Wait(10000));
            try
            {
                ThreadedTaskProcessor.Shutdown();
                Assert.True(task.RanOnBackgroundThread); // the running thread does not keep the program alive
            }
            finally
            {
                task.Release.Set();
                // the processor is static: its threads start again for the other tests
                typeof(ThreadedTaskProcessor).GetMethod("StartThreads", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
        }
    }
}
