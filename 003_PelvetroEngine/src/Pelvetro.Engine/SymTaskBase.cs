namespace Pelvetro.Engine;

using System;
using System.Threading;
using System.Xml.Linq;

/// <summary>
/// Base type for <see cref="ThreadedTaskProcessor"/> tasks. Inheritors
/// run specific task while this class provides common infrastructure.
/// Important: Derived tasks should use a custom state variable for
/// communication.
/// </summary>
public abstract class SymTaskBase : ISymTask {
  private bool canceled;
  protected Canceler cancel;

  /// <summary>
  /// Constructor.
  /// </summary>
  public SymTaskBase(Canceler cancel) {
    this.cancel = cancel;
    Status = SymTaskStatus.New;
    ID = ThreadedTaskProcessor.NextID();
    NotifyTask = null;
    Error = null;
    }

  /// <summary>
  /// Gets the numeric ID for the task;
  /// </summary>
  public int ID { get; private set; }
  /// <summary>
  /// Gets or Sets an object to signal when task is completed. Only used for testing.
  /// </summary>
  public INotifyTask NotifyTask { get; set; }
  /// <summary>
  /// Gets or Sets the <see cref="Exception"/>, if any, generated in task execution
  /// </summary>
  public Exception Error { get; protected set; }
  /// <summary>
  /// Gets or Sets the current status of the task
  /// </summary>
  public SymTaskStatus Status { get; protected set; }

  /// <summary>
  /// Gets the elapsed execution time for the job.
  /// </summary>
  public double Elapsed { get; set; }

  /// <summary>
  /// Indicates whether the job should be canceled.
  /// </summary>
  public bool WasCanceled {
    // && binds tighter than ||, so this is (cancel != null && cancel.Canceled) || canceled. A null
    // Canceler leaves only the local flag.
    get { return cancel != null && cancel.Canceled || canceled; }
    }

  /// <summary>
  /// Cancels the job. There is no built in way to know a
  /// job was canceled during its execution.
  /// </summary>
  public virtual void Cancel() {
    // Sets only this task's flag, never the shared Canceler. It takes effect if seen before
    // Process starts, or if Run polls WasCanceled.
    canceled = true;
    }

  /// <summary>
  /// Gets the type of the task. Used in the <see cref="ToXml()"/> method for
  /// debugging.
  /// </summary>
  public abstract SymTaskType TaskType { get; }

  /// <summary>
  /// Returns an Xml representation of the task status.
  /// </summary>
  public virtual XElement ToXml() {
    XElement result = new("ProcessorTask");
    result.Add(new XAttribute("TaskType", TaskType));
    // The "F4" format uses the current culture, so the decimal separator can vary.
    result.Add(new XAttribute("Elapsed", Elapsed.ToString("F4")));
    return result;
    }

  /// <summary>
  /// Validates a completed job by comparing it to the unitTest validator
  /// if one was supplied.
  /// </summary>
  public virtual bool Validate(ThreadedTaskValidator validator) {
    return true;
    }

  /// <summary>
  /// Runs the job. Includes running the task and any needed post processing.
  /// </summary>
  /// <param name="uiContext">The UI context to use for updates. Use null if not updating the UI.</param>
  public virtual void Process(SynchronizationContext uiContext) {
    // A task canceled before it starts skips Run, posts no UI callbacks and keeps Elapsed at its
    // prior value, but still ends as Completed.
    if (!WasCanceled) {
      Status = SymTaskStatus.Running;
      double start = SymTimer.CurrentMilliseconds;

      Run(uiContext);

      // Only the Run call is timed, as the difference of two SymTimer readings.
      Elapsed = SymTimer.CurrentMilliseconds - start;

      // Error is posted whether or not the task was canceled during Run.
      if (Error != null && uiContext != null) {
        // always update the UI with an error, even if it's canceled
        // this can occur if the processor is closed when waiting for a complex job to complete
        uiContext.Post(UpdateUIError, null);
        }

      // Completed is set even when Error is non-null, so callers must check Error to detect
      // failure.
      Status = SymTaskStatus.Completed;
      if (uiContext != null) {
        uiContext.Post(UpdateUICompleted, null);
        }
      }
    else {
      Status = SymTaskStatus.Completed;
      }
    }

  /// <summary>
  /// Queues a task using the supplied queue enum value.
  /// </summary>
  /// <param name="whichQueue"></param>
  /// <exception cref="Exception"></exception>
  public void QueueTask(ThreadedTaskProcessorQueue whichQueue) {
    // A task already Queued may be queued again, and each call passes it to AddItem. Running or
    // Completed tasks throw.
    if (Status != SymTaskStatus.New && Status != SymTaskStatus.Queued) {
      throw new Exception("Invalid task status");
      }

    Status = SymTaskStatus.Queued;
    ThreadedTaskProcessor.AddItem(this, whichQueue);
    }

  /// <summary>
  /// Runs the task. Whatever state information that is needed should either
  /// get passed into the execute command, or set in the task itself.
  /// </summary>
  public abstract void Run(SynchronizationContext uiContext);

  /// <summary>
  /// If a task has an error, this callback provides a way to communicate
  /// it to the calling ui process. The state parameter is unused and can
  /// be set to null.
  /// </summary>
  public abstract void UpdateUIError(object state);

  /// <summary>
  /// A callback that runs if the TaskBase is processed via the trp.Process call.
  /// It provides a way for the caller to update any needed UI components once
  /// the job has been completed. The state parameter is unused and can be set
  /// to null.
  /// </summary>
  protected virtual void UpdateUICompleted(object state) {
    }
  }
