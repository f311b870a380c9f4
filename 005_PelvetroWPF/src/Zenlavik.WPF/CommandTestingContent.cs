/*
 * Runs the steps of all recorded tests from one queue. RunNext runs them in order and stops at a
 * step that must wait, and ExternalCommandComplete resumes the queue when the awaited completion
 * arrives. While recording, the same method turns each successful command into a step, or, for a
 * completion, attaches it as the wait of the last step. The buttons are hooked up when the command
 * bindings are set up. Record and RunAll do nothing while a recording, a wait or a queued run is
 * active.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
   // The Command Testing form: records the commands processed by the document as a test, and runs the recorded
   // tests again, step by step. A step fails when its command fails or when its data comparer (ITestDataComparer,
   // e.g. UnitTestResultsCmd) doesn't match; a step waits for the completion that was seen while recording
   // (ITestWaitComparer: build complete, unit tests complete) before the next one runs.
   public class CommandTestingContent : ContentBase
   {
      private readonly IDataProvider dataProvider;
      private readonly ViewModelList<CommandTestingItemViewModel, CommandTestingItemContent> items;
      private readonly Queue<CommandTestingStep> runQueue = new Queue<CommandTestingStep>();
      private CommandTestingItemContent recording;
      private CommandTestingStep waitingStep;
      /// <summary>
      /// True only while a step's command is processed inside RunNext, so a completion that arrives
      /// during it marks the step done without restarting the queue from within the step.
      /// </summary>
      private bool running;

      // the completions that a recorded step waits for when it runs again
      private static readonly ITestWaitComparer[] waitComparers = { new WaitComparerBuildComplete(), new WaitComparerUnitTestsComplete() };

      public override IDataProvider DataProvider => dataProvider;

      public ObservableCollection<CommandTestingItemViewModel> Items => items.Items;

      public CommandTestingItemContent ActiveItem { get; set; }

      public IEnumerable<CommandTestingStepViewModel> ActiveContentSteps => ActiveItem?.Steps.Select(step => step.ViewModel) ?? Enumerable.Empty<CommandTestingStepViewModel>();

      /// <summary>
      /// The form is idle only when nothing is being recorded, no step is waiting and nothing is
      /// queued.
      /// </summary>
      public bool RecordButtonVisible => recording == null && waitingStep == null && runQueue.Count == 0;

      public CommandTestingContent(IDataProvider dataProvider) : base(null)
      {
         this.dataProvider = dataProvider;
         items = new ViewModelList<CommandTestingItemViewModel, CommandTestingItemContent>();
         dataProvider.AddCommandProcessor(this);
         ViewModel = new CommandTestingViewModel(this);
      }

      public override void Shutdown()
      {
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
         if (View is CommandTestingView view)
         {
            view.buttonRunAll.Click += (sender, e) => RunAll();
            view.buttonRecord.Click += (sender, e) => Record();
            view.buttonStopRecording.Click += (sender, e) => StopRecording();
         }
         return base.SetupCommands();
      }

      public void Record()
      {
         if (!RecordButtonVisible)
            return;
         // Named from the count of tests; for example, the third recording becomes "Test 3".
         recording = new CommandTestingItemContent("Test " + (items.Count + 1), this);
         items.Add(recording);
         ActiveItem = recording;
         UpdateView();
      }

      public void StopRecording()
      {
         recording = null;
         UpdateView();
      }

      // runs every step of every recorded test
      public void RunAll()
      {
         if (!RecordButtonVisible)
            return;
         foreach (CommandTestingItemContent item in items)
         {
            // Every test is reset and all of its steps are queued before the first step runs.
            item.Reset();
            foreach (var step in item.Steps)
               runQueue.Enqueue(step);
         }
         RunNext();
      }

      private void RunNext()
      {
         while (runQueue.Count > 0)
         {
            var step = runQueue.Dequeue();
            // Only steps with a wait comparer are remembered, so ExternalCommandComplete compares
            // completions against them alone.
            waitingStep = step.WaitComparer != null ? step : null;
            step.WaitDone = false;
            running = true;
            step.Run(dataProvider);
            running = false;
            // A passing step whose completion came during Run needs no wait, and a failed step
            // does not wait at all; in both cases the queue moves on.
            if (waitingStep != null && step.Status == CommandTestStatus.Passed && !step.WaitDone)
               break; // goes on when the completion arrives
            waitingStep = null;
            step.Item.Update();
         }
         UpdateView();
      }

      public override void ExternalCommandComplete(IActionCommand command)
      {
         if (waitingStep != null)
         {
            if (waitingStep.WaitComparer.Compare(command))
            {
               waitingStep.WaitDone = true;
               // While a step is running, RunNext's loop sees WaitDone and continues by itself;
               // only otherwise is the queue resumed here.
               if (!running)
               {
                  var step = waitingStep;
                  waitingStep = null;
                  step.Item.Update();
                  RunNext();
               }
            }
         }
         else if (recording != null && command.Status == ActionCommandStatus.Success)
         {
            // A completion is recorded as the wait of the previous step, not as a step of its own;
            // with no steps yet it is dropped.
            var wait = waitComparers.FirstOrDefault(comparer => comparer.Compare(command));
            if (wait != null)
            {
               if (recording.Steps.Count > 0)
                  recording.Steps[recording.Steps.Count - 1].WaitComparer = wait;
            }
            else if (command is not NotifyCommand)
               recording.Add(new CommandTestingStep(command, recording));
            // Notify commands are not recorded as steps, but the step list is refreshed after any
            // successful command.
            OnPropertyChanged("ActiveContentSteps");
         }
      }

      private void UpdateView()
      {
         OnPropertyChanged("RecordButtonVisiblity");
         OnPropertyChanged("ActiveContentSteps");
      }

      private void OnPropertyChanged(string name)
      {
         // Notices go through the view model, so nothing is raised before it exists.
         ViewModel?.OnPropertyChanged(name);
      }
   }
}
