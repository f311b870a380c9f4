/*
 * Runs type inference for a single expression item as one schedulable task. The task uses the
 * given type comparer and a freshly configured timeout. Any error it raises is turned into an
 * application-level error message tagged "Build".
 */
using System.Threading;
using Zenlavik.Engine;

namespace Zenlavik.DataController
{
    class TypeInferenceProcessorTask : SymTaskBase
    {
        readonly ITypeComparer typeComparer;
        readonly ExprIndexerItem item;

        public override SymTaskType TaskType { get { return SymTaskType.TypeInference; } }

        public TypeInferenceProcessorTask(ExprIndexerItem item, ITypeComparer typeComparer, INotifyTask notifyTask, Canceler cancel) : base(cancel)
        {
            this.item = item;
            this.typeComparer = typeComparer;
            this.NotifyTask = notifyTask;
        }
        public override void Run(SynchronizationContext uiContext)
        {
            // A task canceled before it starts skips inference entirely and does nothing.
            if (!WasCanceled)
            {
                TypeInferenceConfig c = new TypeInferenceConfig();
                // Each run builds its own config, so the timeout is set per expression rather than
                // shared across the batch.
                c.SetTimeout();
                TypeInferencer.Inference(item.MathOnly, typeComparer, c);
            }
        }

        /// <summary>
        /// Error is wrapped at ApplicationException level and added to the shared error manager.
        /// </summary>
        public override void UpdateUIError(object state)
        {
            ExceptionErrorMessage eMsg = new ExceptionErrorMessage(ErrorMessageLevel.ApplicationException, "Build", Error);
            MathCommon.ErrorManager.Add(eMsg);
        }
    }
}
