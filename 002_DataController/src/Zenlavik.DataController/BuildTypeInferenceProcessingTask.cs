/*
 * Fans one type-inference job per expression item out as a group of subtasks on the prioritized
 * queue. Each subtask reports back to this aggregator. When the whole group finishes, the UI-side
 * completion hands it back to the build that created it.
 */
using System.Collections.Generic;
using System.Threading;
using Zenlavik.Engine;

namespace Zenlavik.DataController
{
    public class BuildTypeInferenceListTask : AggregatorTaskBase
    {
        private readonly SymBuild builder;

        public override SymTaskType TaskType { get { return SymTaskType.BuildInferenceList; } }

        public BuildTypeInferenceListTask(SymBuild builder, List<ExprIndexerItem> expressionList, ITypeComparer typeComparer, Canceler cancel, SynchronizationContext uiContext) : base(uiContext, cancel)
        {
            this.builder = builder;

            whichQueue = ThreadedTaskProcessorQueue.Prioritized;

            foreach( ExprIndexerItem item in expressionList)
            {
                TypeInferenceProcessorTask task = new TypeInferenceProcessorTask(item, typeComparer, this, cancel);
                // Subtasks are keyed by their own ID. Each one was built with this aggregator as
                // its notify target, which is how completion flows back here.
                taskList.TryAdd(task.ID, task);
            }
            cancelOnError = true;
        }
        protected override void UpdateUICompleted(object state)
        {
            // This runs through the UI synchronization context passed to the base class, so the
            // build is notified on that context.
            builder.NotifyComplete(this);
        }
    }
}
