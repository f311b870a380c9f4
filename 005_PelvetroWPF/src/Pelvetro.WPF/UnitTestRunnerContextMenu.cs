using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The context menu of the Unit Test Runner: run all unit tests of the document (queued or in debug mode), or cancel the run.
    /// </summary>
    public class UnitTestRunnerContextMenu : SymContextMenu
    {
        /// <summary>
        /// One shared menu instance serves every Unit Test Runner.
        /// </summary>
        public static UnitTestRunnerContextMenu Menu = new UnitTestRunnerContextMenu();

        /// <summary>
        /// Whether each item is enabled comes from the CanExecute handlers bound to these commands.
        /// </summary>
        protected override void Setup()
        {
            Items.Add(BuildMenuItem(CommandList.RunAllUnitTestsCommand));
            Items.Add(BuildMenuItem(CommandList.RunAllUnitTestsDebugCommand));
            Items.Add(BuildMenuItem(CommandList.CancelDocUnitTestsCommand));
        }
    }
}
