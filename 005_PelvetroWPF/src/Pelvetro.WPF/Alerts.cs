/*
 * Runs rendering work for display content on a worker thread, then sizes, builds and renders its
 * visuals on the UI side. ModuleRenderingTask gathers a module's rendering tasks, makes itself
 * each task's NotifyTask and hands every task the same pending list. Content that is not ready
 * when its task completes waits in that list. The next task whose content is ready renders its own
 * content and then every ready entry in the list. When all tasks finish, the module is either shut
 * down, if ShutDownOnComplete was called, or has a measure invalidation queued at ContextIdle
 * priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class GenerateRenderingTask : SymTaskBase
    {
        public ContentBase Content { get; private set; }
        /// <summary>
        /// Shared with sibling tasks of the same module; when null, this task renders its content
        /// on its own without waiting on others.
        /// </summary>
        private List<ContentBase> pendingList;
        /// <summary>
        /// Passed through to GenerateDisplayInTask for the worker-side generation.
        /// </summary>
        readonly System.Windows.Threading.DispatcherPriority priority;

        public override SymTaskType TaskType
        {
            get { return SymTaskType.Rendering; }
        }

        public GenerateRenderingTask(ContentBase content, Canceler cancel, System.Windows.Threading.DispatcherPriority priority)
          : base(cancel)
        {
            Content = content;
            this.priority = priority;
        }

        public void SetPendingList(List<ContentBase> pendingList)
        {
            this.pendingList = pendingList;
        }

        public override bool Validate(ThreadedTaskValidator validator)
        {
            // Content is compared by reference, so only one rendering task per content object is
            // in process at a time; with no clash, the base class decides.
            foreach (GenerateRenderingTask task in validator.InProcessTasks.Where(t => t is GenerateRenderingTask).Cast<GenerateRenderingTask>())
            {
                if (task.Content == Content)
                {
                    return false;
                }
            }

            return base.Validate(validator);
        }

        public override void Run(System.Threading.SynchronizationContext uiContext)
        {
            NamedTimer timer = SymTimer.Start("RenderingTask");

            // we might get a cancel at any time
            try
            {
                if (!WasCanceled) // skip if we have been cancelled
                {
                    Content.GenerateDisplayInTask(priority);
                }
            }
            catch (Exception ex)
            {
                // we have to check for a thread abort exception here because worker threads in a service are
                // typically thread swept and killed after ~15 seconds, that's not an error
                if (!(ex is System.Threading.ThreadAbortException))
                {
                    // The exception goes to the provider only for a live, uncancelled task with a
                    // provider, but Error is recorded in both cases.
                    if (!WasCanceled && Content.DataProvider != null)
                    {
                        Content.DataProvider.SubmitException(ex);
                    }
                    Error = ex;
                }
            }
            timer.Stop();
        }

        public override void UpdateUIError(object state)
        {
            // Wraps the recorded Error as an application-level error labelled "Render" and adds it
            // to the provider's error list.
            ExceptionErrorMessage error = new ExceptionErrorMessage(ErrorMessageLevel.ApplicationError, "Render", Error);
            Content.DataProvider.AddErrorToErrorList(error);
        }

        protected override void UpdateUICompleted(object state)
        {
            if (pendingList != null)
            {
                // Content that is not yet ready is parked in the shared list instead of being
                // rendered now.
                if (Content.ReadyToRender())
                {
                    Content.UpdateSize();
                    Content.BuildVisuals();

                    // Render it
                    Content.RenderVisuals(VisualDisplay.RenderType.Immediate);

                    // Each pass takes the first ready item, renders it and removes it, then
                    // searches again. For example, with [A not ready, B ready] B is rendered and
                    // removed, and A stays for a later task.
                    ContentBase nextReady = pendingList.FirstOrDefault(item => item.ReadyToRender());
                    while (nextReady != null)
                    {
                        nextReady.UpdateSize();
                        nextReady.BuildVisuals();
                        nextReady.RenderVisuals(VisualDisplay.RenderType.Immediate);

                        pendingList.Remove(nextReady);

                        nextReady = pendingList.FirstOrDefault(item => item.ReadyToRender());
                    }
                }
                else
                {
                    pendingList.Add(Content);
                }
            }
            else
            {
                // Standalone path with no shared list: render immediately without checking
                // readiness.
                Content.UpdateSize();
                Content.BuildVisuals();

                // Render it
                Content.RenderVisuals(VisualDisplay.RenderType.Immediate);
            }
        }
    }

    public class ModuleRenderingTask : AggregatorTaskBase
    {
        /// <summary>
        /// Set by ShutDownOnComplete and read when the aggregate completes.
        /// </summary>
        private bool shutdown;
        readonly EditableContentBase module;
        /// <summary>
        /// The single list every child task parks unready content in.
        /// </summary>
        readonly List<ContentBase> pendingList = new List<ContentBase>();

        public override SymTaskType TaskType
        {
            get { return SymTaskType.ModuleRendering; }
        }

        public ModuleRenderingTask(EditableContentBase module, System.Threading.SynchronizationContext uiContext, Canceler cancel)
          : base(uiContext, cancel)
        {
            this.module = module;

            foreach (GenerateRenderingTask task in module.BuildRenderingTasks())
            {
                task.NotifyTask = this;
                task.SetPendingList(pendingList);
                // TryAdd skips a task whose ID is already present, and count is read from the
                // dictionary afterwards so it matches the tasks actually added.
                taskList.TryAdd(task.ID, task);
            }

            count = taskList.Count;

            whichQueue = ThreadedTaskProcessorQueue.Prioritized;
        }

        public void ShutDownOnComplete()
        {
            // Cancels every child task; the module itself is shut down only later, in
            // UpdateUICompleted.
            foreach (ISymTask task in taskList.Values)
            {
                task.Cancel();
            }
            shutdown = true;
        }

        protected override void UpdateUICompleted(object state)
        {
            try
            {
                if (shutdown)
                {
                    module.Shutdown();
                }
                else
                {
                    // When there is no current Application, nothing is queued; ContextIdle defers
                    // the measure until higher-priority dispatcher work is done.
                    System.Windows.Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        module.InvalidateMeasure();
                    }));
                }
            }
            catch { }
        }
    }
}
