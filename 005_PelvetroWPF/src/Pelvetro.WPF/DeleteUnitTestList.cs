/*
 * An undoable command that removes several unit tests from one parent and drops their expressions
 * from the index. It records each returned position so that InsertUnitTestList can restore it.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System.Collections.Generic;

namespace Pelvetro.WPF
{
    internal class DeleteUnitTestList : ActionCommandContainer
    {
        internal List<UnitTestItemContent> ExprList;
        internal UnitTestContent ParentContent;

        internal DeleteUnitTestList(List<UnitTestItemContent> exprList, UnitTestContent parentContent) : base(ActionCommandType.DeleteUnitTestList)
        {
            ExprList = exprList;
            ParentContent = parentContent;
        }

        public override void Execute()
        {
            List<IndexedUnitTest> deleteList = new List<IndexedUnitTest>();
            int index = -1;

            foreach (UnitTestItemContent nxtEx in ExprList)
            {
                index = ParentContent.DeleteUnitTest(nxtEx);
                Controller.IndexManager.DeleteExprFromIndexer(nxtEx.Expression.HighlightExpression.MathExpr, Container);

                // Prepending reverses the order, so undo reinserts the last removal first. For
                // example, from ABCDE, deleting C at 2 and then E at 3 is undone by inserting E at
                // 3 and then C at 2.
                deleteList.Insert(0, new IndexedUnitTest(index, nxtEx));
            }

            // With an empty list, index stays -1 and no highlight is set.
            if (index >= 0)
            {
                ParentContent.SetHighlightAfterIndex(index);
            }

            ParentContent.ViewModel.OnPropertyChanged("TotalsText");

            Status = ActionCommandStatus.Success;
            if (Undo == null)
            {
                Undo = new InsertUnitTestList(deleteList, ParentContent) { CommandSource = this.CommandSource };
            }
        }
    }
}
