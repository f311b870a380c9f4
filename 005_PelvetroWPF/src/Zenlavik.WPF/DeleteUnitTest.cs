/*
 * Undoable commands that remove unit-test rows from a UnitTestContent list and put them back,
 * keeping the expression indexer in step. DeleteUnitTest and InsertUnitTest undo each other for a
 * single row. DeleteUnitTestList and InsertUnitTestList pair up the same way for a batch. Each
 * delete records the position it removed a row from, so that its undo can return the row to that
 * place.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;
using Xceed.Wpf.Toolkit;

namespace Zenlavik.WPF
{
   /// <summary>
   /// Pairs a row with the position it held when it was deleted, which is where InsertUnitTestList
   /// puts it back.
   /// </summary>
   internal class IndexedUnitTest
   {
      internal int Index;
      internal UnitTestItemContent UnitTest;

      internal IndexedUnitTest(int index, UnitTestItemContent unitTest)
      {
         Index = index;
         UnitTest = unitTest;
      }
   }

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
         foreach (var expr in ExprList)
         {
            ParentContent.InsertUnitTest(expr.Index, expr.UnitTest);
            // Indexes the row's highlight expression, which is the same one DeleteUnitTestList
            // removes.
            Controller.IndexManager.AddExprToIndexer(expr.UnitTest.Expression.HighlightExpression.MathExpr, Container);
         }

         Status = ActionCommandStatus.Complete;

         // The undo deletes the rows in ExprList order.
         var unitTestList = ExprList.Select(u => u.UnitTest).Cast<UnitTestItemContent>().ToList();
         if (Undo == null)
         {
            Undo = new DeleteUnitTestList(unitTestList, ParentContent) { CommandSource = CommandSource };
         }
      }
   }

   internal class DeleteUnitTest : ActionCommandContainer
   {
      internal UnitTestItemContent ItemContent;

      internal UnitTestContent ParentContent;

      internal DeleteUnitTest(UnitTestItemContent itemContent) : base(ActionCommandType.DeleteUnitTest)
      {
         ItemContent = itemContent;
         ParentContent = itemContent.ParentContent as UnitTestContent;
         if (ParentContent == null)
            throw new Exception("Invalid parent.");
      }

      public override void Execute()
      {
         // The expression leaves the indexer before the row leaves its parent.
         Controller.IndexManager.DeleteExprFromIndexer(ItemContent.TestInfo.UnitTestExpression);

         // The returned position is what the undo reinserts at.
         int index = ParentContent.DeleteUnitTest(ItemContent);
         ParentContent.ViewModel.OnPropertyChanged("TotalsText");

         Status = ActionCommandStatus.Complete;

         // The detached item keeps these cleared results, so a reinsertion through undo shows no
         // earlier outcome.
         ItemContent.TestInfo.TestStatus = UnitTestStatus.None;
         ItemContent.TestInfo.ActualResult = null;
         ItemContent.TestInfo.ErrorMessage = null;
         ItemContent.Update();

         if (Undo == null)
         {
            Undo = new InsertUnitTest(ItemContent, index, ParentContent) { Container = Container, CommandSource = CommandSource };
         }
      }
   }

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
         List<IndexedUnitTest> indexList = new List<IndexedUnitTest>();
         // Stays -1 when ExprList is empty, which skips the highlight step.
         int index = -1;
         foreach (var expr in ExprList)
         {
            index = ParentContent.DeleteUnitTest(expr);
            Controller.IndexManager.DeleteExprFromIndexer(expr.Expression.HighlightExpression.MathExpr);
            // Inserting at the front stores the deletions newest first. For rows A, B, C, deleting
            // B and then C records (1, C) and then (1, B). Reinserting in that order gives A, C
            // and then A, B, C.
            indexList.Insert(0, new IndexedUnitTest(index, expr));
         }

         // The highlight is placed relative to the last row deleted.
         if (index >= 0)
            ParentContent.SetHighlightAfterIndex(index);

         ParentContent.ViewModel.OnPropertyChanged("TotalsText");

         Status = ActionCommandStatus.Complete;
         
         if (Undo == null)
         {
            Undo = new InsertUnitTestList(indexList, ParentContent) { CommandSource = CommandSource };
         }
      }
   }
}
