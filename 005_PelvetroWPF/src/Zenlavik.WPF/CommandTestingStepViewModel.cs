using Zenlavik.DataController;

namespace Zenlavik.WPF
{
   // A step of the active command test, as the list of the Command Testing form shows it
   public class CommandTestingStepViewModel : MathNotifyBase
   {
      private readonly CommandTestingStep step;

      /// <summary>
      /// This shows the Command member of the recorded action command.
      /// </summary>
      public string Command => step.Command.Command.ToString();

      public CommandTestStatus Status => step.Status;

      public string Error => step.Error;

      public CommandTestingStepViewModel(CommandTestingStep step)
      {
         this.step = step;
      }

      /// <summary>
      /// The owning test's Update raises this, because step status changes are not notified when
      /// they happen.
      /// </summary>
      internal void Update()
      {
         OnPropertyChanged(nameof(Status));
         OnPropertyChanged(nameof(Error));
      }

      /// <summary>
      /// The error is added in parentheses only when it is not empty.
      /// </summary>
      public override string ToString() => string.IsNullOrEmpty(Error) ? $"{Command}: {Status}" : $"{Command}: {Status} ({Error})";
   }
}
