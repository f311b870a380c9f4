/*
 * Builds one shared context menu for function rows in the execution details tree, with two toggles
 * whose labels depend on the function at hand. The static constructor creates every item once and
 * binds each to a command from CommandList; enabling and running those commands is handled by
 * whichever command bindings receive them. Update rewrites both toggle headers from a function's
 * state, so the labels match the function last passed in. Separators split the menu into toggles
 * and expansion, navigation, and copying.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF
    {
    static class ExecutionDetailFunctionContextMenu
        {
        /// <summary>
        /// Both toggles are held as fields because Update changes their headers. The other items
        /// never change after construction.
        /// </summary>
        static readonly MenuItem showClauses;
        static readonly MenuItem showBindings;

        internal static ContextMenu Menu { get; private set; }

        static ExecutionDetailFunctionContextMenu()
            {
            ExecutionDetailFunctionContextMenu.Menu = new ContextMenu();
            ExecutionDetailFunctionContextMenu.showClauses = new MenuItem
                {
                Command = CommandList.ShowHideAllClausesCommand
                };
            ExecutionDetailFunctionContextMenu.Menu.Items.Add(ExecutionDetailFunctionContextMenu.showClauses);
            ExecutionDetailFunctionContextMenu.showBindings = new MenuItem
                {
                Command = CommandList.ShowHideAllMatchesCommand
                };
            ExecutionDetailFunctionContextMenu.Menu.Items.Add(ExecutionDetailFunctionContextMenu.showBindings);
            ExecutionDetailFunctionContextMenu.Menu.Items.Add(new MenuItem
                {
                Command = CommandList.ExpandThisResultCommand
                });
            ExecutionDetailFunctionContextMenu.Menu.Items.Add(new Separator());
            ExecutionDetailFunctionContextMenu.Menu.Items.Add(new MenuItem
                {
                Command = CommandList.GoToDetailsCommand,
                Header = "Go to function"
                });
            ExecutionDetailFunctionContextMenu.Menu.Items.Add(new MenuItem
            {
                Command = CommandList.GoToParentClauseCommand,
                Header = "Go to parent clause"
                });
            ExecutionDetailFunctionContextMenu.Menu.Items.Add(new Separator());
            ExecutionDetailFunctionContextMenu.Menu.Items.Add(new MenuItem
                {
                Command = CommandList.CopyCommand
                });
            ExecutionDetailFunctionContextMenu.Menu.Items.Add(new MenuItem
                {
                Command = CommandList.CopyAsUnitTestCommand
                });
            }

        /// <summary>
        /// Each header names the action its toggle will take. If the function currently shows
        /// everything, the text offers a filter; otherwise it offers to show all. HasResult selects
        /// the filter wording for both toggles at once. For example, HasResult false,
        /// ShowAllClauses true and ShowAllMatches false give "Show only clauses that matched" and
        /// "Show all matches".
        /// </summary>
        internal static void Update(ExecDetailsItemFunction item)
            {
            string showFilteredClausesText = "Show only clauses that matched";
            if (item.HasResult)
                showFilteredClausesText = "Show only clauses with a result";
            ExecutionDetailFunctionContextMenu.showClauses.Header = item.ShowAllClauses ? showFilteredClausesText : "Show all clauses";

            string showFilteredMatchesText = "Show only successful matches";
            if (item.HasResult)
                showFilteredMatchesText = "Show only matches with a result";
            ExecutionDetailFunctionContextMenu.showBindings.Header = item.ShowAllMatches ? showFilteredMatchesText: "Show all matches";
            }

        }
    }
