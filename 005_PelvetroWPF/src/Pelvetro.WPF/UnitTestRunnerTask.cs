using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Pelvetro.Engine;
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
  /// <summary>
  /// The task object for processing all unit tests in the runner (or from all modules).
  /// </summary>
  public class UnitTestRunnerTask : AggregatorTaskBase
  {
    private readonly Stopwatch timer;
    private readonly UnitTestRunnerContent content;

    public override SymTaskType TaskType { get { return SymTaskType.UnitTestRunner; } }

    /// <summary>
    /// Every item task is moved to the Background queue. Items with no enabled tests are dropped,
    /// so they are never started or counted.
    /// </summary>
    public UnitTestRunnerTask(UnitTestRunnerContent content, IEnumerable<UnitTestRunnerItemContent> itemList, Canceler cancel, SynchronizationContext uiContext) : base(uiContext, cancel)
    {
      this.content = content;
      timer = new Stopwatch();
      whichQueue = ThreadedTaskProcessorQueue.Standard;
      foreach (UnitTestRunnerItemContent itemContent in itemList)
      {
        UnitTestRunnerItemTask task = new UnitTestRunnerItemTask(itemContent, this, cancel, uiContext);
        task.SetPriority(ThreadedTaskProcessorQueue.Background);
        if (task.Count > 0)
          taskList.TryAdd(task.ID, task);
      }
    }

    public override void Start()
    {
      // The count is taken when the run starts, from the item tasks kept in the constructor.
      count = taskList.Count;
      Status = SymTaskStatus.Running;
      timer.Start();
      // Sub tasks run one after another in ascending ID order. Entries that are not aggregator
      // tasks are skipped.
      foreach (ISymTask task in taskList.Values.OrderBy(task => task.ID))
      {
        // The sub tasks are not being queued for processing through the task scheduler.
        // They are being executed synchronously here, or the associated task list would have to be
        // duplicated to avoid excessive flashing between the test runner ready and error state.
        AggregatorTaskBase subTask = task as AggregatorTaskBase;
        if (subTask != null)
          subTask.Start();
      }
    }

    protected override void UpdateUICompleted(object state)
    {
      // The stopwatch runs from Start until UI completion, so the total includes any gaps between
      // item runs.
      timer.Stop();
      NotifyRunAllUnitTestsFromRunner command = new NotifyRunAllUnitTestsFromRunner();
      content.DataProvider.ProcessCommand(command);

      content.ElapsedTime = timer.Elapsed;

      content.RunUnitTestCommandComplete();
    }
  }
}
