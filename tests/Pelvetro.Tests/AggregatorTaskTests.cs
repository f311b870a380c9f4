using System.Threading;

namespace Pelvetro.Tests
{
    // The unit test runner's aggregator task (AggregatorTaskBase): it runs the tasks it holds.
    public class AggregatorTaskTests
    {
        // an aggregator holding one child, as UnitTestModuleTask holds its unit tests
        private sealed class OneChildTask : AggregatorTaskBase
        {
            public OneChildTask(ISymTask child) : base(null, new Canceler()) { taskList.TryAdd(child.ID, child); }
            public override SymTaskType TaskType => SymTaskType.Test;
        }

        [Fact]
        public void AggregatorTaskRunsItsChildWhenNotCanceled()
        {
            var child = new NullTask(null, new Canceler());
            var aggregator = new OneChildTask(child);

            aggregator.Process(SynchronizationContext.Current);

            // Both statuses are checked. The aggregator reaching Completed alone would not show
            // that its child ran.
            Assert.Equal(SymTaskStatus.Completed, child.Status);
            Assert.Equal(SymTaskStatus.Completed, aggregator.Status);
        }
    }
}
