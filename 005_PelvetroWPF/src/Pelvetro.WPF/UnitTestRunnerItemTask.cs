/*
 * Runs every enabled unit test of one runner entry as a child UnitTestProcessorTask, with all
 * children sharing one configuration and the caller's canceler. Each child gets a MathContext
 * whose type comparer is built from that test's declarations. When all children finish,
 * UpdateUICompleted notifies the data provider and shows the elapsed time on the entry.
 * SetPriority lets a parent move the task to another queue.
 */
using System;
using System.Linq;
using System.Threading;
using Pelvetro.Engine;
using Pelvetro.DataController;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
  /// <summary>
  /// A component of the <see cref="UnitTestRunnerTask"/>.
  /// </summary>
  public class UnitTestRunnerItemTask : AggregatorTaskBase
  {
    private readonly UnitTestRunnerItemContent content;

    public override SymTaskType TaskType { get { return SymTaskType.UnitTestRunnerItem; } }

    public UnitTestRunnerItemTask(UnitTestRunnerItemContent content, INotifyTask notifyTask, Canceler cancel, SynchronizationContext uiContext) : base(uiContext, cancel)
    {
      this.content = content;
      // The parent runner passes itself here.
      NotifyTask = notifyTask;
      whichQueue = ThreadedTaskProcessorQueue.Standard;

      MemberContainer owner = content.DataProvider.Doc.ActiveLinkList.Owner(content.Container);

      UnitTestConfiguration unitTestConfiguration = new UnitTestConfiguration((UnitTest)content.Container.Member, content.DataProvider);

      // Declarations are looked up per test here for the context's comparer.
      // UnitTestProcessorTask.Run looks them up again for its own context.
      foreach (UnitTestInfo info in content.UnitTestMember.UnitTests.Where(u => !u.Disabled))
      {
        MathOnlyObj decl = info.GetDeclarations(content.DataProvider, unitTestConfiguration.BindingList);
        ITypeComparer comparer = content.DataProvider.GetTypeComparer(decl);
        MathContext context = new MathContext(cancel, content.DataProvider, comparer, ExecDetailStatus.DetailsOff);
        if (owner != null)
          context.ClauseOwnerNameID = owner.Member.NameID;
        // Using this as the notify task makes an invalid test count as Error rather than
        // NotUnitTest.
        UnitTestProcessorTask task = new UnitTestProcessorTask(info, context, unitTestConfiguration, content.DataProvider, this);
        taskList.TryAdd(task.ID, task);
      }
      // The runner adds this task only when count is above zero, so an entry with no enabled tests
      // is left out.
      count = taskList.Count;
    }

    public void SetPriority(ThreadedTaskProcessorQueue whichPriority)
    {
      whichQueue = whichPriority;
    }

    protected override void UpdateUICompleted(object state)
    {
      NotifyRunUnitTestsFromRunner command = new NotifyRunUnitTestsFromRunner(content.Container);
      content.DataProvider.ProcessCommand(command);

      // Elapsed is cast to whole milliseconds, so 1500.7 becomes 1.5 seconds and the fraction is
      // dropped.
      content.ElapsedTime = new TimeSpan(0, 0, 0, 0, (int)Elapsed);
      content.Update();
    }
  }
}
