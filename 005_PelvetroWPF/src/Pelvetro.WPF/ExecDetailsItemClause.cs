using System.Windows.Controls;
using Pelvetro.Engine;

namespace Pelvetro.WPF
    {
    /// <summary>
    /// A clause of a function in the execution details, with its matches (by default only the successful ones,
    /// or those with a result when the clause has one).
    /// </summary>
    public class ExecDetailsItemClause : ExecutionDetailsItemContent
        {
        public ExecutionDetailClause Clause { get; }

        public ExecDetailsItemClause(ExecutionDetailClause clause, ITypeComparer typeComparer, ContentBase parentContent)
            : base(clause, typeComparer, parentContent)
            {
            this.Clause = clause;
            // Replaces the base menu with the clause menu for this item.
            this.ViewModel.CurrentMenu = ExecutionDetailClauseContextMenu.Menu;
            }

        internal override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
            {
            // Refreshes the clause menu from this item each time, just before it opens.
            ExecutionDetailClauseContextMenu.Update(this);
            }
        }
    }
