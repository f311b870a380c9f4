/*
 * Space-mode autocomplete whose choice replaces the expression enclosing the space rather than the
 * space itself.
 */
using Pelvetro.DataController;
using Pelvetro.Engine ;

namespace Pelvetro.WPF
{
    internal class AutocompleteListSpace : AutocompleteListExpression
    {
        public override AutocompleteStatus Status
        {
            get { return buildList == null ? AutocompleteStatus.New : buildList.Status ; }
            protected set { buildList.Status = value; }
        }

        public override bool ShowAllVisible
        {
            get { return true; }
        }

        #region Constructor

        public AutocompleteListSpace(MathExpressionContent exprContent) : base(exprContent)
        {
            exprMode = AutocompleteListMode.Space;
        }

        #endregion

        #region Method Overrides

        /// <summary>
        /// A null choice is ignored. The sub-expression's location is taken relative to the
        /// highlight expression, and Parent moves it one level up, so the replacement covers the
        /// enclosing expression. When there is no sub-expression, Parent is applied to an empty
        /// location.
        /// </summary>
        public override void ApplyResult(AutocompleteItemContent selectedContent)
        {
            if (selectedContent != null)
            {
                MathOnlyObj result = SetupResult(selectedContent.MathExpr);

                MathLocation resultLocation = (exprContent != null && exprContent.SubExpr != null)
                    ? MathLocation.Create(exprContent.HighlightExpression.MathExpr, exprContent.SubExpr.MathExpr)
                    : new MathLocation();
                resultLocation.Parent(); // select expression above space

                exprContent.UpdateEditMode(EditType.Expression, false, true);
                exprContent.ReplaceHighlightExpression(result, resultLocation);
                // Unlike the base class, the notification also sets UpdateProperties.
                exprContent.ProcessCommand(new NotifyHighlightChange(true) {UpdateProperties = true});
                // Goes through buildList, so this needs a prior Update.
                Status = AutocompleteStatus.Cancelled;
            }
        }

        #endregion
    }
}
