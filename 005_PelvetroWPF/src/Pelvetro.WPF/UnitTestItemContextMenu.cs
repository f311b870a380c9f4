using System.Windows.Controls;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The context menu of a unit test item: insert, run or disable the test, and the clipboard commands.
    /// </summary>
    public class UnitTestItemContextMenu : SymContextMenu
    {
        public static UnitTestItemContextMenu Menu = new UnitTestItemContextMenu();

        private MenuItem disableUnitTest;

        protected override void Setup()
        {
            Items.Add(new MenuItem { Header = "Insert unit test", Command = CommandList.InsertCommand });
            Items.Add(new MenuItem { Command = CommandList.RunUnitTestCommand });
            disableUnitTest = new MenuItem { Command = CommandList.DisableUnitTestCommand };
            Items.Add(disableUnitTest);
            Items.Add(new Separator());
            MenuCutCopyPasteDelete();
        }

        /// <summary>
        /// Names the disable item after the state of the unit test the menu opens on.
        /// </summary>
        internal void Update(UnitTestInfo testInfo)
        {
            disableUnitTest.Header = testInfo.Disabled ? "Enable unit test" : "Disable unit test";
        }
    }
}
