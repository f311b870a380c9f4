/*
 * Undoable toggle of a unit test's disabled flag that also refreshes the row and its parent's
 * totals text.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using Xceed.Wpf.Toolkit;

namespace Zenlavik.WPF
{
   internal class DisableUnitTest : ActionCommandContainer
   {
      internal bool Disabled;
      internal UnitTestItemContent ItemContent;

      internal DisableUnitTest(MemberContainer container, UnitTestItemContent itemContent, bool disabled) : base(ActionCommandType.UnitTestDisable, container)
      {
         Disabled = disabled;
         ItemContent = itemContent;
      }

      public override void Execute()
      {
         if (Undo == null)
         {
            // Built before the assignment, so it captures the current Disabled value, and running
            // it sets the flag back.
            Undo = new DisableUnitTest(Container, ItemContent, ItemContent.TestInfo.Disabled) { CommandSource = CommandSource };
         }

         ItemContent.TestInfo.Disabled = Disabled;
         ItemContent.Update();

         // Raised on the parent's view model so that bindings to TotalsText are read again.
         ItemContent.ParentContent.ViewModel.OnPropertyChanged("TotalsText");

         Status = ActionCommandStatus.Success;
      }
   }
}
