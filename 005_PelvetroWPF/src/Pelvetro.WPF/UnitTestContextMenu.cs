using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The context menu of a unit test module where no unit test is highlighted: insert a unit test, or paste.
    /// </summary>
    public class UnitTestContextMenu : SymContextMenu
    {
        public static UnitTestContextMenu Menu = new UnitTestContextMenu();

        protected override void Setup()
        {
            Items.Add(new MenuItem { Header = "Insert unit test", Command = CommandList.InsertCommand });
            Items.Add(new Separator());
            Items.Add(new MenuItem { Command = CommandList.PasteCommand });
        }
    }
}
