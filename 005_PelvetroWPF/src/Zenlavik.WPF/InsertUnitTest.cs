/*
 * Undoable command that inserts one unit-test row at a given position in a UnitTestContent list
 * and registers its expression with the indexer. Its undo is a DeleteUnitTest for the same row,
 * and that command's undo is an InsertUnitTest again.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using Xceed.Wpf.Toolkit;

namespace Zenlavik.WPF
{
   internal class InsertUnitTest : ActionCommandContainer
   {
      /// <summary>
      /// Index after insert to delete.
      /// </summary>
      internal int InsertIndex;
      internal UnitTestItemContent ItemContent;

      internal UnitTestContent ParentContent;

      // From a redo
      internal InsertUnitTest(UnitTestItemContent itemContent, int index, UnitTestContent parentContent) : base(ActionCommandType.InsertUnitTest)
      {
         InsertIndex = index;
         ParentContent = parentContent;

         // When no item is supplied, a blank unit test is created and wrapped for this parent.
         if (itemContent == null)
         {
            var exprInfo = new UnitTestInfo(MathCommon.NewUnitTest());
            ItemContent = new UnitTestItemContent(exprInfo, ParentContent);
         }
         else
         {
            ItemContent = itemContent;
         }
      }

      public override void Execute()
      {
         // Since we are likely redoing, the target syntax is likely newly reparsed, so refresh the renders too.
         ItemContent.Expression.SetRenderingChanged(true);

         // When this command is the undo of a DeleteUnitTest, InsertIndex is the position that the
         // delete returned.
         ParentContent.InsertUnitTest(InsertIndex, ItemContent);
         Controller.IndexManager.AddExprToIndexer(ItemContent.TestInfo.UnitTestExpression, Container);

         Status = ActionCommandStatus.Complete;
         
         if (Undo == null)
         {
            // The DeleteUnitTest constructor throws unless the item's ParentContent is a
            // UnitTestContent.
            Undo = new DeleteUnitTest(ItemContent) { Container = Container, CommandSource = CommandSource };
         }
      }
   }
}
