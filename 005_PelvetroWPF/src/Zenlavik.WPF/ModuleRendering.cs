/*
 * Bundles all of a module's rendering tasks into one aggregate on the Priority0 queue. Each child
 * reports to this task and shares one pending list, so contents finished too early can be rendered
 * by a sibling. On completion, the module is shut down if ShutDownOnComplete was called. Otherwise
 * a remeasure is queued at ContextIdle priority.
 */
using Zenlavik.Engine;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Zenlavik.WPF
{
  public class ModuleRenderingTask : AggregatorTaskBase
  {

    bool shutdown = false;
    readonly EditableContentBase module;

    public override PelvetroTaskType TaskType { get { return PelvetroTaskType.ModuleRendering; } }

    readonly List<ContentBase> pendingList = new List<ContentBase>();

    public ModuleRenderingTask(EditableContentBase module, SynchronizationContext uiContext, Canceler cancel) : base(uiContext, cancel)
    {
      this.module = module;

      foreach (GenerateRenderingTask task in module.BuildRenderingTasks())
      {
        task.NotifyTask = this;
        task.SetPendingList(this.pendingList);
        // TryAdd keyed by task ID, so a duplicate ID is silently dropped. count is taken
        // afterwards, so it matches what was actually stored.
        taskList.TryAdd(task.ID, task);
      }

      count = taskList.Count;
      whichQueue = ThreadedTaskProcessorQueue.Priority0;
    } 

    public void ShutDownOnComplete()
    {
      // Cancels every child first. The module shutdown itself waits for completion.
      foreach (IPelvetroTask task in taskList.Values)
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
          var app = Application.Current;
          // Application.Current can be null, for example outside a WPF application, so the
          // remeasure is then skipped.
          if (app != null)
            app.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() =>
            {
              module.InvalidateMeasure();
            }
            ));
        }
      }
      catch { }
    }

  }
}
