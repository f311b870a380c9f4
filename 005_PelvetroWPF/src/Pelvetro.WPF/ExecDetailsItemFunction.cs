using System.Windows.Controls;
using Pelvetro.Engine;

namespace Pelvetro.WPF
    {
    /// <summary>
    /// A function call in the execution details: its clauses (by default only those that matched,
    /// or that gave a result when the call has one) and their matches.
    /// </summary>
    public class ExecDetailsItemFunction : ExecutionDetailsItemContent
        {
        public ExecutionDetailFunction Function { get; }

        /// <summary>
        /// True only when the recorded call has at least one clause among its items, so the
        /// show/hide clauses command has something to toggle.
        /// </summary>
        public bool CanShowAllClauses { get { return this.CanShow<ExecutionDetailClause>(); } }

        public ExecDetailsItemFunction(ExecutionDetailFunction function, ITypeComparer typeComparer, ContentBase parentContent)
            : base(function, typeComparer, parentContent)
            {
            this.Function = function;
            this.ViewModel.CurrentMenu = ExecutionDetailFunctionContextMenu.Menu;
            }

        protected override bool IsVisible(IDetailDisplay child)
            {
            // Clauses are filtered here before the base rule. If the call gave a result, only
            // clauses with a result stay; otherwise only the clauses that matched stay.
            if (child is ExecutionDetailClause && !this.ShowAllClauses)
                return this.HasResult ? child.Result != null : child.HasMatches;
            return base.IsVisible(child);
            }

        internal void ShowClauses()
            {
            // This toggles, so one command both shows and hides. Refresh rebuilds the children
            // with the new filter.
            this.ShowAllClauses = !this.ShowAllClauses;
            this.Refresh();
            }

        internal override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
            {
            ExecutionDetailFunctionContextMenu.Update(this);
            }
        }
    }
