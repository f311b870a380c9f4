/*
 * Generates one content's display on a worker thread, then builds and renders its visuals when the
 * task completes on the UI side. Validate rejects a task whose content already has a
 * GenerateRenderingTask in process. When an aggregator supplies a shared pending list, a content
 * that is not ready to render is parked in that list. Each later content that is ready renders
 * itself and then renders and removes every parked item that has become ready. Without a list, the
 * content renders directly.
 */
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Zenlavik.WPF
{
  public class GenerateRenderingTask : PelvetroTaskBase
  {

    public ContentBase Content { get; private set; }
    public override PelvetroTaskType TaskType { get { return PelvetroTaskType.GenerateRendering; } }

    /// <summary>
    /// Shared with sibling tasks. It is null for a standalone task.
    /// </summary>
    List<ContentBase> pendingList;
    readonly DispatcherPriority priority;

    public GenerateRenderingTask(ContentBase content, Canceler cancel, DispatcherPriority priority) : base(cancel)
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
      // Compares by reference, so two tasks for the same content object never run at once.
      foreach (GenerateRenderingTask nxt in validator.InProcessTasks.Where(t => t is GenerateRenderingTask).Cast<GenerateRenderingTask>())
      {
        if (nxt.Content == Content)
          return false;
      }
      return base.Validate(validator);
    }

    public override void Run(SynchronizationContext uiContext)
    {

      NamedTimer timer = PelvetroTimer.Start("RenderingTask");

      try
      {
        if (!WasCanceled)
          Content.GenerateDisplayInTask(priority);
      }
      catch (Exception ex)
      {
        // A thread abort is not stored in Error or reported to the data provider.
        if (!(ex is ThreadAbortException))
        {
          if (!WasCanceled && Content.DataProvider != null)
            Content.DataProvider.SubmitException(ex);
          this.Error = ex;
        }
      }
      timer.Stop();
    }

    public override void UpdateUIError(object state)
    {
      MathCommon.ErrorManager.Add(new ExceptionErrorMessage(ErrorMessageLevel.Critical, "Render", Error));
    }

    protected override void UpdateUICompleted(object state)
    {
      if (pendingList != null)
      {
        if (Content.ReadyToRender())
        {
          Content.UpdateSize();
          Content.BuildVisuals();
          Content.RenderVisuals(RenderType.UpdateScreen);

          // ToList takes a snapshot, because removing from pendingList while enumerating the live
          // Where query would throw.
          var cntList = pendingList.Where(item => item.ReadyToRender()).ToList();
          foreach (var item in cntList)
          {
            item.UpdateSize();
            item.BuildVisuals();
            item.RenderVisuals(RenderType.UpdateScreen);
            pendingList.Remove(item);
          }
        }
        else
        {
          // Example: A completes before it is ready and is parked here. B then completes ready, so
          // it renders B and then A if A is ready by then.
          pendingList.Add(Content);
          return;
        }
      }
      else
      {
        Content.UpdateSize();
        Content.BuildVisuals();
        Content.RenderVisuals(RenderType.UpdateScreen);
      }
    }

  }
}
