/*
 * Keeps one row for each unit test module of the open document and runs all of their enabled tests
 * as one run. The run is either started as a task or processed on the calling thread for
 * debugging. Cancel serves as the running flag: BuildTask sets it, and CancelRun or
 * RunUnitTestCommandComplete clears it, which turns the run commands back on. Document changes
 * reported through ExternalCommandComplete rebuild the rows only while no run is active. Results
 * reported by a module or by the runner refresh the rows and the totals line.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
  /// <summary>
  /// The Unit Test Runner form: lists the unit test modules of the document and runs all of their
  /// tests (each module through a <see cref="UnitTestRunnerItemTask"/>), showing the results per module and in total.
  /// </summary>
  public class UnitTestRunnerContent : ContentBase
  {
    private readonly IDataProvider dataProvider;
    private readonly ViewModelList<UnitTestRunnerItemViewModel, UnitTestRunnerItemContent> items;

    public override IDataProvider DataProvider { get { return dataProvider; } }

    public ObservableCollection<UnitTestRunnerItemViewModel> Items { get { return items.Items; } }

    public Canceler Cancel { get; private set; }

    public TimeSpan ElapsedTime { get; set; }

    /// <summary>
    /// Counts over every enabled test of every row. For example, 5 tests where 3 passed, 1 failed
    /// and 1 is still New give "5 tests: 3 passed, 1 failed, 0 errors, 1 not run". Running counts
    /// as not run, and the NotUnitTest states count as errors through IsError.
    /// </summary>
    public string TotalsText
    {
      get
      {
        var tests = items.SelectMany(item => item.EnabledTests).ToList();
        string text = string.Format("{0} tests: {1} passed, {2} failed, {3} errors, {4} not run",
          tests.Count,
          tests.Count(t => t.TestStatus == UnitTestStatus.Passed),
          tests.Count(t => t.TestStatus == UnitTestStatus.Failed),
          tests.Count(t => UnitTestRunnerItemContent.IsError(t.TestStatus)),
          tests.Count(t => t.TestStatus == UnitTestStatus.New || t.TestStatus == UnitTestStatus.Running));
        // The time is appended only when it is above zero, and Initialize resets it to zero.
        if (ElapsedTime > TimeSpan.Zero)
          text += string.Format(" ({0:F2} s)", ElapsedTime.TotalSeconds);
        return text;
      }
    }

    public UnitTestRunnerContent(IDataProvider dataProvider) : base(null)
    {
      this.dataProvider = dataProvider;
      items = new ViewModelList<UnitTestRunnerItemViewModel, UnitTestRunnerItemContent>();
      // Registered so that ExternalCommandComplete hears the document's commands; Shutdown removes
      // the registration.
      dataProvider.AddCommandProcessor(this);
      ViewModel = new UnitTestRunnerViewModel(this);
      // Runs after the view model is set, so the TotalsText notice raised by Initialize reaches
      // it.
      Initialize();
    }

    // one item for each unit test module of the document
    public void Initialize()
    {
      // Clears the old rows first. Modules are filtered to UnitTest members and sorted by name,
      // and with no document the list stays empty.
      items.Shutdown();
      if (dataProvider.Doc != null)
      {
        foreach (MemberContainer container in dataProvider.GetUnitTestList().Where(c => c.Member is UnitTest).OrderBy(c => c.Member.ToString()))
          items.Add(new UnitTestRunnerItemContent(this, container));
      }
      ElapsedTime = TimeSpan.Zero;
      ViewModel?.OnPropertyChanged("TotalsText");
    }

    public override void Shutdown()
    {
      // Stops a run in progress before the rows it updates are shut down.
      Cancel?.Cancel();
      dataProvider.RemoveCommandProcessor(this);
      items.Shutdown();
      base.Shutdown();
    }

    public override void ProcessCommand(IActionCommand command)
    {
      UpdateCommand(command);
      dataProvider.ProcessCommand(command);
    }

    internal override CommandBindingCollection SetupCommands()
    {
      CommandBindingCollection commands = base.SetupCommands();
      commands.Add(new CommandBinding(CommandList.RunAllUnitTestsCommand, ExecuteRunAll, CanExecuteRunAll));
      commands.Add(new CommandBinding(CommandList.RunAllUnitTestsDebugCommand, ExecuteRunAllDebug, CanExecuteRunAll));
      commands.Add(new CommandBinding(CommandList.CancelDocUnitTestsCommand, ExecuteCancel, CanExecuteCancel));
      return commands;
    }

    private void CanExecuteRunAll(object sender, CanExecuteRoutedEventArgs e)
    {
      // A run is allowed only when a document is open and no run is active, that is, when Cancel
      // is null.
      e.CanExecute = Cancel == null && dataProvider.Doc != null;
      e.Handled = true;
    }

    private void ExecuteRunAll(object sender, ExecutedRoutedEventArgs e)
    {
      ProcessCommand(new RunAllUnitTestsCommand(this));
      e.Handled = true;
    }

    private void ExecuteRunAllDebug(object sender, ExecutedRoutedEventArgs e)
    {
      ProcessCommand(new RunAllUnitTestsDebugCommand(this));
      e.Handled = true;
    }

    private void CanExecuteCancel(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = Cancel != null;
      e.Handled = true;
    }

    private void ExecuteCancel(object sender, ExecutedRoutedEventArgs e)
    {
      CancelRun();
      e.Handled = true;
    }

    // runs all unit tests of all modules in the task queue
    public void RunAll()
    {
      var task = BuildTask();
      task?.Start();
    }

    // runs all unit tests of all modules synchronously, on this thread
    public void RunAllDebug()
    {
      var task = BuildTask();
      // BuildTask returns null when nothing can run, and then no task is processed.
      task?.Process(SynchronizationContext.Current);
    }

    private UnitTestRunnerTask BuildTask()
    {
      // Returns null while a run is active, so a second run can't start on top of it.
      if (Cancel != null)
        return null;
      // Rebuilds the rows from the current document before resetting them, so the run covers
      // modules added since the last refresh.
      Initialize();
      if (!items.Any(item => item.TestCount > 0))
        return null; // no test to run: the runner would wait for none and stay running
      foreach (UnitTestRunnerItemContent item in items)
        item.Reset();
      // Set before the task is built, so CanExecuteRunAll disables the run commands and the task
      // holds this same canceler.
      Cancel = new Canceler();
      return new UnitTestRunnerTask(this, items.ToList(), Cancel, SynchronizationContext.Current);
    }

    public void CancelRun()
    {
      // Cleared at once, so the run commands are enabled again without waiting for the task to
      // finish.
      Cancel?.Cancel();
      Cancel = null;
    }

    // called by the UnitTestRunnerTask when all modules are done
    public void RunUnitTestCommandComplete()
    {
      Cancel = null;
      foreach (UnitTestRunnerItemContent item in items)
        item.Update();
      ViewModel?.OnPropertyChanged("TotalsText");
      // Asks WPF to query CanExecute again, so the run and cancel commands reflect the cleared
      // Cancel right away.
      System.Windows.Input.CommandManager.InvalidateRequerySuggested();
    }

    public override void ExternalCommandComplete(IActionCommand command)
    {
      switch (command.Command)
      {
        case ActionCommandType.FileNew:
        case ActionCommandType.FileOpen:
        case ActionCommandType.FileClose:
        case ActionCommandType.AddUnitTest:
        case ActionCommandType.DeleteLink:
        case ActionCommandType.DeleteFolder:
        case ActionCommandType.UpdateMemberName:
          // Skipped during a run, so the rows being run are not shut down and replaced while the
          // task still works on them.
          if (Cancel == null)
            Initialize();
          break;
        case ActionCommandType.RunUnitTests:
          // Only the notices of results from a module or from the runner refresh the rows; other
          // RunUnitTests commands change nothing here.
          if (command is NotifyRunUnitTestsFromModule || command is NotifyRunUnitTestsFromRunner)
          {
            foreach (UnitTestRunnerItemContent item in items)
              item.Update();
            ViewModel?.OnPropertyChanged("TotalsText");
          }
          break;
      }
    }
  }
}
