/*
 * Holds a recorded command test as an ordered list of steps and derives the test's result from
 * them. Steps come in through Add. Each step's Run sends its command to a data provider and marks
 * the step Failed on a command error or a failed data comparison, and Passed otherwise. Reset sets
 * every step back and then calls Update. Update recomputes the test status and error and raises
 * change notifications for the item's view model and each step's view model, so it must follow any
 * change of step results for the form to show that change.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
   // A recorded command test: its steps, and whether it passed when it last ran
   public class CommandTestingItemContent : ContentBase, ITestStatus
   {
      public string Name { get; }

      public List<CommandTestingStep> Steps { get; } = new List<CommandTestingStep>();

      public CommandTestStatus Status { get; set; }

      public string Error { get; set; }

      public CommandTestingItemContent(string name, ContentBase parentContent) : base(parentContent)
      {
         Name = name;
         ViewModel = new CommandTestingItemViewModel(this);
      }

      internal void Add(CommandTestingStep step)
      {
         Steps.Add(step);
      }

      internal void Reset()
      {
         foreach (var step in Steps)
            step.Reset();
         Update();
      }

      // the test fails with its first failed step, and passes when all of its steps passed
      internal void Update()
      {
         // Example: steps Passed, Failed, NotRun give Failed with the second step's error. Passed,
         // Passed give Passed. An empty list, or any NotRun step with no failure, gives NotRun.
         var failed = Steps.FirstOrDefault(step => step.Status == CommandTestStatus.Failed);
         Status = failed != null ? CommandTestStatus.Failed
            : Steps.Count > 0 && Steps.All(step => step.Status == CommandTestStatus.Passed) ? CommandTestStatus.Passed
            : CommandTestStatus.NotRun;
         Error = failed?.Error;
         // The names are plain strings and must match the Status, Error and ImageSource properties
         // of CommandTestingItemViewModel. ImageSource is raised because it is derived from
         // Status.
         ViewModel?.OnPropertyChanged("Status");
         ViewModel?.OnPropertyChanged("Error");
         ViewModel?.OnPropertyChanged("ImageSource");
         // Step view models are refreshed here because neither Reset nor Run on a step raises any
         // notification itself.
         foreach (var step in Steps)
            step.ViewModel.Update();
      }
   }

   // A step of a command test: a recorded command, run again through the data provider
   public class CommandTestingStep : ITestStatus
   {
      public IActionCommand Command { get; }

      public CommandTestingItemContent Item { get; }

      public ITestWaitComparer WaitComparer { get; set; }

      // the completion the step waits for has arrived
      internal bool WaitDone { get; set; }

      public CommandTestStatus Status { get; set; }

      public string Error { get; set; }

      public CommandTestingStepViewModel ViewModel { get; }

      public CommandTestingStep(IActionCommand command, CommandTestingItemContent item)
      {
         Command = command;
         Item = item;
         ViewModel = new CommandTestingStepViewModel(this);
      }

      internal void Reset()
      {
         // Returns the step to NotRun with no error. A command that is also a data comparer is
         // told to Clear as well.
         Status = CommandTestStatus.NotRun;
         Error = null;
         (Command as ITestDataComparer)?.Clear();
      }

      internal void Run(IDataProvider dataProvider)
      {
         dataProvider.ProcessCommand(Command);
         // A command error wins over the comparison, which is only made when the command did not
         // end in Error.
         if (Command.Status == ActionCommandStatus.Error)
         {
            Status = CommandTestStatus.Failed;
            Error = Command.ErrorMessage;
         }
         else if (Command is ITestDataComparer comparer && !comparer.Compare())
         {
            Status = CommandTestStatus.Failed;
            Error = comparer.Error;
         }
         else
            Status = CommandTestStatus.Passed;
      }
   }
}
