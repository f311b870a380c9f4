/*
 * An undoable command that sets a unit test's disabled flag, then refreshes the item and its
 * parent's totals.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    internal class DisableUnitTest : ActionCommandContainer
    {
        internal bool Disabled;
        internal UnitTestItemContent ItemContent;

        internal DisableUnitTest(MemberContainer container, UnitTestItemContent itemContent, bool disabled) : base(ActionCommandType.DisableUnitTest, container)
        {
            Disabled = disabled;
            ItemContent = itemContent;
        }

        public override void Execute()
        {
            // The undo is built before the flag changes, so it captures the old value. Running the
            // undo restores that value, and the undo's own undo sets the new value again.
            if (Undo == null)
            {
                Undo = new DisableUnitTest(Container, ItemContent, ItemContent.TestInfo.Disabled) { CommandSource = this.CommandSource };
            }

            ItemContent.TestInfo.Disabled = Disabled;
            ItemContent.Update();
            ItemContent.ParentContent.ViewModel.OnPropertyChanged("TotalsText");

            Status = ActionCommandStatus.Executed;
        }
    }
}
