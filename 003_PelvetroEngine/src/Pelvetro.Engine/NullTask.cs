/*
 * Task that does nothing when run and reports itself as a Test task. AggregatorTaskBase.Start adds
 * one to an empty group, with the group as its notify target.
 */
using System.Threading;

namespace Pelvetro.Engine
{
    public class NullTask : SymTaskBase
    {
        public override SymTaskType TaskType { get { return SymTaskType.Test; } }

        public NullTask(INotifyTask notifyTask, Canceler cancel) : base(cancel)
        {
            NotifyTask = notifyTask;
        }

        public override void Run(SynchronizationContext uiContext)
        {
        }

        public override string ToString()
        {
            return string.Format("NullTask {0}", ID);
        }

        public override void UpdateUIError(object state)
        {
        }

    }
}
