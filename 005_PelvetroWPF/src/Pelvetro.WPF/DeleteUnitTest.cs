/*
 * An undoable command that removes one unit test from its parent list and from the expression
 * index. It prepares an InsertUnitTest that puts the test back at the index the deletion returned.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    internal class DeleteUnitTest : ActionCommandContainer
    {
        internal UnitTestItemContent ItemContent;
        internal UnitTestContent ParentContent;

        internal DeleteUnitTest(UnitTestItemContent itemContent) : base(ActionCommandType.UnitTestDeleteTest)
        {
            ItemContent = itemContent;

            ParentContent = itemContent.ParentContent as UnitTestContent;

            // Only items whose parent is a UnitTestContent can be deleted; any other parent makes
            // the constructor throw.
            if (ParentContent == null)
            {
                throw new System.Exception("Invalid parent.");
            }
        }

        public override void Execute()
        {
            Controller.IndexManager.DeleteExprFromIndexer(ItemContent.TestInfo.UnitTestExpression, Container);

            int index = ParentContent.DeleteUnitTest(ItemContent);

            ParentContent.ViewModel.OnPropertyChanged("TotalsText");

            Status = ActionCommandStatus.Success;

            // The removed item is reset to an untested state, so if undo reinserts it, it shows no
            // old result or error.
            ItemContent.TestInfo.TestStatus = UnitTestStatus.New;
            ItemContent.TestInfo.ActualResult = null;
            ItemContent.TestInfo.ErrorMessage = null;
            ItemContent.Update();

            if (Undo == null)
            {
                Undo = new InsertUnitTest(ItemContent, index, ParentContent) { Container = Container, CommandSource = this.CommandSource };
            }
        }
    }
}
