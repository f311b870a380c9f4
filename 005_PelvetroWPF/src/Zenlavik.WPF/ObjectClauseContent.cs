using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    /// <summary>
    /// A clause of an object in an object module: its expression, edited in place, and whether it is enabled.
    /// </summary>
    public class ObjectClauseContent : MathExpressionContent
    {
        /// <summary>
        /// The model clause; Enabled reads and writes through to it.
        /// </summary>
        public ObjectClause Clause { get; }

        /// <summary>
        /// The object the clause belongs to.
        /// </summary>
        public ObjectModuleItemContent Item => ParentContent as ObjectModuleItemContent;

        public bool Enabled
        {
            get => Clause.Enabled;
            set
            {
                Clause.Enabled = value;
                // Marks the rendering as changed so the display redraws the clause in its new
                // enabled state.
                SetRenderingChanged(true);
            }
        }

        public ObjectClauseContent(ObjectClause clause, ContentBase parentContent)
            : base(clause.Clause, ObjectModuleClauseContextMenu.Menu, parentContent)
        {
            Clause = clause;
        }

        internal override DocumentReplaceExpression GetReplaceExprCommand(ExpressionReplacement replacement)
        {
            // Requires the parent to be an ObjectModuleItemContent; with any other parent Item is
            // null.
            return new DocumentReplaceClauseExpression(replacement, Item.ObjectItem);
        }

        internal override void ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Every clause is constructed with this same menu instance, so the menu is pointed at
            // this clause before it is shown.
            ObjectModuleClauseContextMenu.Menu.Update(Clause);
        }
    }
}
