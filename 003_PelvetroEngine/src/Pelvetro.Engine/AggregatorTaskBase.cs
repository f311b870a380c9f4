/*
 * Runs a group of child tasks as one task. Children are keyed by ID: Start queues them, or Run
 * processes them inline. Notify handles each finished child by moving it from taskList to
 * completedList, adding its elapsed time and reporting progress. When taskList empties, Completed
 * marks the group done, posts to the UI context and notifies this task's own NotifyTask, so groups
 * can nest. Cancel, and cancel-on-error, reach only the children still pending.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Pelvetro.Engine
{
    public abstract class AggregatorTaskBase : SymTaskBase, INotifyTask, ISymTask
    {
        /// <summary>
        /// Captured at construction and used by Completed and UpdateProgress; Process instead posts
        /// errors on the context passed to it.
        /// </summary>
        protected SynchronizationContext uiContext;
        protected bool cancelOnError;
        protected int count;
        protected bool progressNotification;
        /// <summary>
        /// Last progress value reported, 0 to 100; UpdateProgress fires only when the rounded
        /// percentage changes.
        /// </summary>
        public int PercentComplete;

        /// <summary>
        /// Children not yet finished; Notify moves each one into completedList, and an empty
        /// taskList is the signal to complete.
        /// </summary>
        protected ConcurrentDictionary<int, ISymTask> taskList = new ConcurrentDictionary<int, ISymTask>();
        protected ConcurrentDictionary<int, ISymTask> completedList = new ConcurrentDictionary<int, ISymTask>();
        protected ThreadedTaskProcessorQueue whichQueue = ThreadedTaskProcessorQueue.Standard;

        public int Count { get { return count; } }

        public AggregatorTaskBase(SynchronizationContext uiContext, Canceler cancel) : base(cancel)
        {
            this.uiContext = uiContext;
        }

        public virtual void Start()
        {
            Status = SymTaskStatus.Running;
            // An empty group gets a NullTask whose notify target is this aggregator, so Completed
            // can still fire once that task reports back.
            if (taskList.IsEmpty)
            {
                var task = new NullTask(this, cancel);
                taskList.TryAdd(task.ID, task);
            }
            // count is taken before non-New tasks are removed below, and it is the denominator for
            // PercentComplete.
            count = taskList.Count;

            // Keys are copied and sorted first because the loop removes entries; queueing follows
            // ascending ID order.
            var keys = new List<int>(taskList.Keys.OrderBy(item => item));
            foreach (var taskKey in keys)
            {
                var task = taskList[taskKey];
                if (task.Status == SymTaskStatus.New)
                {
                    task.QueueTask(whichQueue);
                }
                else
                {
                    taskList.TryRemove(task.ID, out ISymTask removedTask);
                }
            }
        }

        public override void Run(SynchronizationContext uiContext)
        {
            count = taskList.Count;
            // ToList snapshot, because Notify removes each task from taskList during the loop.
            foreach (var task in taskList.Values.ToList())
            {
                task.Process(uiContext);
                Notify(task);
            }
        }

        public override void Cancel()
        {
            base.Cancel();
            if (Status != SymTaskStatus.Completed)
            {
                // Copy taken because child cancellation may change taskList; a completed group
                // skips this step.
                var tasksToCancel = new List<ISymTask>(taskList.Values);
                foreach (var task in tasksToCancel)
                {
                    task.Cancel();
                }
            }
        }

        public override void Process(SynchronizationContext uiContext)
        {
            if (!WasCanceled)
            {
                Status = SymTaskStatus.Running;
                Run(uiContext);
                // Errors are posted on the uiContext argument rather than the field.
                if (Error != null)
                {
                    uiContext.Post(UpdateUIError, null);
                }
            }
            else
            {
                Status = SymTaskStatus.Completed;
            }
        }

        public override XElement ToXml()
        {
            var xml = new XElement("AggregatorTask");
            xml.Add(new XAttribute("TaskType", TaskType));
            xml.Add(new XAttribute("Count", count));
            // F4 gives four decimals, e.g. 1.5 becomes 1.5000.
            xml.Add(new XAttribute("Elapsed", Elapsed.ToString("F4")));

            var allTasksElement = new XElement("TaskList");
            xml.Add(allTasksElement);
            foreach (var task in taskList.Values)
            {
                allTasksElement.Add(task.ToXml());
            }

            var allCompletedTaskElement = new XElement("CompletedList");
            xml.Add(allCompletedTaskElement);
            foreach (var task in completedList.Values)
            {
                allCompletedTaskElement.Add(task.ToXml());
            }

            return xml;
        }

        public override void UpdateUIError(object state)
        {
        }

        public virtual void Notify(ISymTask item)
        {
            taskList.TryRemove(item.ID, out ISymTask removedTask);
            completedList.TryAdd(item.ID, item);
            Elapsed += item.Elapsed;

            // Example: 3 of 8 done gives 37.5, which Math.Round rounds to even, 38; count comes
            // from Start or Run.
            var pct = (int)Math.Round((100.0 * completedList.Count) / count);
            if (progressNotification)
            {
                if (pct != PercentComplete)
                {
                    PercentComplete = pct;
                    UpdateProgress();
                }
            }

            // With cancelOnError, a failing child cancels the children still pending.
            if (item.Error != null && cancelOnError)
            {
                Cancel();
            }

            if (taskList.IsEmpty)
            {
                // A canceled group completes even if its Status was never set to Running.
                if (Status == SymTaskStatus.Running || WasCanceled)
                {
                    Completed();
                }
            }
        }

        protected virtual void Completed()
        {
            // Guard makes completion one-shot when several paths reach it.
            if (Status != SymTaskStatus.Completed)
            {
                Status = SymTaskStatus.Completed;
                uiContext?.Post(UpdateUICompleted, null);
                if (NotifyTask != null)
                {
                    // Passes completion upward, so a parent aggregator counts this whole group as
                    // one finished child.
                    NotifyTask.Notify(this);
                }
            }
        }

        protected virtual void UpdateProgress()
        {
            uiContext.Post(UpdateUIProgress, null);
        }

        protected virtual void UpdateUIProgress(object state)
        {
        }

    }
}
