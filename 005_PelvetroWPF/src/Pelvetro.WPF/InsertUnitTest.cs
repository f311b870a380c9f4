/*
 * Inserts a unit test into a unit test list at a given index and registers its expression with the
 * index manager so errors can be located. Its undo deletes the same item. A small pair type keeps
 * an item together with its index.
 */
using System;
using System.Windows;
using Pelvetro.Engine;
using System.Windows.Controls;
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
  internal class InsertUnitTest : ActionCommandContainer
  {
    internal int InsertIndex;  
    internal UnitTestItemContent ItemContent;
    internal UnitTestContent ParentContent;

    internal InsertUnitTest (UnitTestItemContent itemContent, int index, UnitTestContent parentContent) : base(ActionCommandType.UnitTestInsertTest)
    {
      InsertIndex = index;
      ParentContent = parentContent;

      // A null item means a fresh unit test is built from MathCommon.NewUnitTest under the parent
      // content.
      if (itemContent == null)
      {
        UnitTestInfo info = new UnitTestInfo(MathCommon.NewUnitTest());
        ItemContent = new UnitTestItemContent(info, ParentContent);
      }
      else
      {
        ItemContent = itemContent;
      }
    }
    
    public override void Execute()
    {
      // generate expression for syntax highlighting
      ItemContent.Expression.SetRenderingChanged(true);

      // insert unit test into document
      ParentContent.InsertUnitTest(InsertIndex, ItemContent);

      // add the expression to the indexer so we know where errors are at
      Controller.IndexManager.AddExprToIndexer(ItemContent.TestInfo.UnitTestExpression, Container);

      Status = ActionCommandStatus.Success;

      // Only the first run builds the undo, and it is given this command's container and command
      // source.
      if (Undo == null)
        Undo = new DeleteUnitTest(ItemContent) {Container = Container, CommandSource = CommandSource};
    }
  }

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
}
