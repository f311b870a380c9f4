/*
 * Collects a module's unit test items, either all of them or only the highlighted ones. For each
 * enabled item it builds one UnitTestItemProcessorTask and adds it to the aggregator's task list.
 * Start clears every item's previous outcome, marks the items about to run as Running, and then
 * hands off to the base start. When all children finish, UpdateUICompleted reports the elapsed
 * time to the data provider, refreshes the totals text and resets highlighting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Pelvetro.Engine;
using Pelvetro.DataController;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
  /// <summary>
  /// The task object for processing unit tests from a module.
  /// </summary>
  internal class UnitTestModuleTask : AggregatorTaskBase
  {
    private readonly bool selectedOnly;
    private readonly UnitTestContent content;
    private readonly IEnumerable<UnitTestItemContent> items;

    public override SymTaskType TaskType { get { return SymTaskType.UnitTestModule; } }

    public UnitTestModuleTask(UnitTestContent content, bool selectedOnly, SynchronizationContext uiContext) : base(uiContext, content.Cancel)
    {
      this.content = content;
      this.selectedOnly = selectedOnly;
      whichQueue = ThreadedTaskProcessorQueue.Standard;
      // This is a lazy LINQ query that is enumerated in the loop below. When selectedOnly is set,
      // it is replaced by the highlighted items.
      items = content.Items.Select(vm => (UnitTestItemContent)vm.Content);
      if (selectedOnly)
        items = content.HighlightedItems;

      IContentEditor editor = (IContentEditor)content.DataProvider;
      UnitTestConfiguration config = new UnitTestConfiguration((UnitTest)content.Container.Member, content.DataProvider);
      MemberContainer owner = editor.Doc.ActiveLinkList.Owner(content.Container);
      // Disabled tests get no task, so a module whose tests are all disabled ends up with an empty
      // task list.
      foreach (UnitTestItemContent item in items.Where(i => !i.TestInfo.Disabled))
      {
        // Every child context carries this task's canceler, and the child task takes its own
        // canceler from context.Cancel. Cancelling the module therefore reaches every item.
        MathContext context = new MathContext(cancel, editor, item.TypeComparer, ExecDetailStatus.DetailsOff);
        // With no owning container, ClauseOwnerNameID keeps its default.
        if (owner != null)
          context.ClauseOwnerNameID = owner.Member.NameID;
        // Passing this as the notify task links each child to the module. It also makes an invalid
        // test count as Error rather than NotUnitTest.
        UnitTestItemProcessorTask task = new UnitTestItemProcessorTask(item, context, config, editor, this);
        taskList.TryAdd(task.ID, task);
      }
    }

    public override void Start()
    {
      // The reset covers all items, not just the selected ones, so unselected items also lose
      // their previous result and error.
      foreach (UnitTestItemContent item in content.Items.Select(u => (UnitTestItemContent)u.Content))
      {
        item.TestInfo.TestStatus = UnitTestStatus.New;
        item.TestInfo.ActualResult = null;
        item.TestInfo.ErrorMessage = null;
        item.Update();
      }

      IEnumerable<UnitTestItemContent> testInfoEnum = content.Items.Select(vm => (UnitTestItemContent)vm.Content);
      if (selectedOnly)
        testInfoEnum = content.HighlightedItems;
      // The selection and Disabled filter are evaluated again here. They match the constructor's
      // only if the highlight and disabled flags have not changed since then.
      foreach (UnitTestItemContent item in testInfoEnum.Where(i => !i.TestInfo.Disabled))
      {
        item.TestInfo.TestStatus = UnitTestStatus.Running;
        item.Update();
      }

      base.Start();
    }

    protected override void UpdateUICompleted(object state)
    {
      // The empty catch below discards any exception from these notifications.
      try
      {
        NotifyRunUnitTestsFromModule command = new NotifyRunUnitTestsFromModule(content.Container, Elapsed);
        content.DataProvider.ProcessCommand(command);
        content.ViewModel.OnPropertyChanged("TotalsText");

        // we do this to turn highlighting back to its normal color
        content.ProcessCommand(new NotifyHighlightChange(false));
      }
      catch { }
    }
  }
}
