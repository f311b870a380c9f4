/*
 * Builds one shared context menu for clause rows in the execution details tree and relabels its
 * matches toggle for the clause at hand. The static constructor creates the menu and its
 * command-bound items once. Update then rewrites only the toggle's header from a clause's state,
 * so the label always matches the clause last passed to Update.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF
    {
    static class ExecutionDetailClauseContextMenu
        {
        /// <summary>
        /// Kept as a field, unlike the other items, because Update has to reach it later to change
        /// its header.
        /// </summary>
        static readonly MenuItem showBindings;

        internal static ContextMenu Menu { get; private set; }

        static ExecutionDetailClauseContextMenu()
            {
            ExecutionDetailClauseContextMenu.Menu = new ContextMenu();
            ExecutionDetailClauseContextMenu.showBindings = new MenuItem
                {
                Command = CommandList.ShowHideAllMatchesCommand,
                };
            ExecutionDetailClauseContextMenu.Menu.Items.Add(ExecutionDetailClauseContextMenu.showBindings);

            ExecutionDetailClauseContextMenu.Menu.Items.Add(new MenuItem
                {
                Command = CommandList.ExpandThisResultCommand
                });
            ExecutionDetailClauseContextMenu.Menu.Items.Add(new MenuItem
                {
                Command = CommandList.GoToDetailsCommand,
                    Header = "Go to clause"
                });
            ExecutionDetailClauseContextMenu.Menu.Items.Add(new Separator());
            ExecutionDetailClauseContextMenu.Menu.Items.Add(new MenuItem
                {
                Command = CommandList.CopyCommand
                });
            }

        /// <summary>
        /// The header names the action the toggle will take. If ShowAllMatches is true it offers a
        /// filter, otherwise "Show all matches". HasResult picks the filter wording: HasResult true
        /// with ShowAllMatches true gives "Show only matches with a result".
        /// </summary>
        internal static void Update(ExecDetailsItemClause item)
            {
            string showFilteredMatchesText = "Show only successful matches";
            if (item.HasResult)
                showFilteredMatchesText = "Show only matches with a result";
            ExecutionDetailClauseContextMenu.showBindings.Header = item.ShowAllMatches ? showFilteredMatchesText : "Show all matches";
            }
        }
    }
