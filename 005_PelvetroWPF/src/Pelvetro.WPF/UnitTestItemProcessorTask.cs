/*
 * Runs one unit test item through the base processor on a worker thread, then posts UpdateUI to
 * the UI thread so the item content receives the finished Details and OverflowStack. The
 * single-item subclass passes no notify task, and after the base UI update it sends the item a
 * highlight-change command.
 */
using System.Threading;
using Pelvetro.Engine;
using Pelvetro.DataController;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
  /// <summary>
  /// The task object for processing unit tests from a unit test item
  /// </summary>
  internal class UnitTestItemProcessorTask : UnitTestProcessorTask
  {
    protected readonly UnitTestItemContent item;

    public override SymTaskType TaskType { get { return SymTaskType.UnitTestItem; } }

    public UnitTestItemProcessorTask(UnitTestItemContent item, MathContext context, UnitTestConfiguration config, IObjectDataProvider dataProvider, INotifyTask notifyTask) : base(item.TestInfo, context, config, dataProvider, notifyTask)
    {
      this.item = item;
    }

    public override void Run(SynchronizationContext uiContext)
    {
      base.Run(uiContext);
      // Posting after base.Run returns means UpdateUI runs on the UI context and only after
      // Details and OverflowStack have been filled in.
      uiContext.Post(UpdateUI, null);
    }
    
    protected virtual void UpdateUI(object state)
    {
      item.UpdateAfterExecute(Details, OverflowStack);
    }

    public override string ToString()
    {
      return string.Format("UnitTestItemProcessorTask {0}", ID);
    }
  }

  /// <summary>
  /// The task object for processing unit tests from a unit test item
  /// </summary>
  internal class UnitTestSingleItemProcessorTask : UnitTestItemProcessorTask
  {
    /// <summary>
    /// With a null notifyTask, the base Run marks a test that builds no valid result as NotUnitTest
    /// instead of Error.
    /// </summary>
    public UnitTestSingleItemProcessorTask(UnitTestItemContent item, MathContext context, UnitTestConfiguration config, IObjectDataProvider dataProvider) : base(item, context, config, dataProvider, null)
    {
    }

    protected override void UpdateUI(object state)
    {
      base.UpdateUI(state);
      // This is sent only after the base update has pushed the results into the item.
      NotifyHighlightChange command = new NotifyHighlightChange(false);
      item.ProcessCommand(command);
    }

    public override string ToString()
    {
      return string.Format("UnitTestSingleItemProcessorTask {0}", ID);
    }
  }
}
