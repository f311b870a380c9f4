/*
 * An undoable command that reinserts unit tests at stored positions and adds their expressions
 * back to the index. Its undo is a DeleteUnitTestList over the same items.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.WPF
{
    internal class InsertUnitTestList : ActionCommandContainer
    {
        internal List<IndexedUnitTest> ExprList;
        internal UnitTestContent ParentContent;

        public InsertUnitTestList(List<IndexedUnitTest> exprList, UnitTestContent parentContent) : base(ActionCommandType.InsertUnitTestList)
        {
            ExprList = exprList;
            ParentContent = parentContent;
        }

        public override void Execute()
        {
            // Items are inserted in list order, so each stored index must be valid at the moment
            // its item is inserted; DeleteUnitTestList builds the list in that order.
            foreach (IndexedUnitTest nxtDel in ExprList)
            {
                ParentContent.InsertUnitTest(nxtDel.Index, nxtDel.UnitTest);
                Controller.IndexManager.AddExprToIndexer(nxtDel.UnitTest.Expression.HighlightExpression.MathExpr, Container);
            }

            Status = ActionCommandStatus.Success;

            if (Undo == null)
            {
                List<UnitTestItemContent> nodeList = ExprList.Select(u => u.UnitTest).
                    Cast<UnitTestItemContent>().ToList();

                Undo = new DeleteUnitTestList(nodeList, ParentContent) { CommandSource = this.CommandSource };
            }
        }
    }
}
