using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The context menu of a unit test item: insert, run or disable the test, and the clipboard commands.
    /// </summary>
    public class UnitTestItemContextMenu : SymContextMenu
    {
        public static UnitTestItemContextMenu Menu = new UnitTestItemContextMenu();

        protected override void Setup()
        {
            Items.Add(new MenuItem { Header = "Insert unit test", Command = CommandList.InsertCommand });
            Items.Add(new MenuItem { Command = CommandList.RunUnitTestCommand });
            Items.Add(new MenuItem { Command = CommandList.DisableUnitTestCommand });
            Items.Add(new Separator());
            MenuCutCopyPasteDelete();
        }
    }
}
