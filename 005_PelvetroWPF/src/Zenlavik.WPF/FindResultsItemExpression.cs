/*
 * Leaf row of the results tree, wrapping one FindItem. It shows the found expression, and in
 * Replace mode its replacement, as read-only MathExpressionContent. It reports the item's Replaced
 * flag as its Removed state, so parents drop it after a replacement. Build must be called to
 * create the expression contents; until then ExpressionContent is null and SetSelected skips
 * highlighting.
 */
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.WPF
{
    public class FindResultsItemExpression : FindResultsItemContent
    {
        public MathExpressionContent ExpressionContent;
        public MathExpressionContent ReplaceContent;

        public override string Name { get { return item.Expression.ToString(); } }

        public MathOnlyObj GoToExpr { get { return item.GoToExpr; } }

        private readonly FindItem item;

        /// <summary>
        /// A row counts as removed once its item is marked Replaced; the parents' RemoveReplaced
        /// uses this to drop it.
        /// </summary>
        public override bool Removed
        {
            get { return item.Replaced; }
        }

        public override bool RenderingChanged { get { return ExpressionContent.RenderingChanged || (ReplaceContent != null && ReplaceContent.RenderingChanged); } }
        public FindResultsItemExpression(FindItem item, FindReplaceMode mode, ContentBase parentContent) : base(mode, parentContent)
        {
            this.item = item;
            ViewModel = new FindResultsItemExpressionViewModel(this);
            ImageSource = UICommon.GetImageString(ImageType.GreenCheck);

        }

        public override void UpdateRendering()
        {
            ExpressionContent?.GenerateDisplay(true);
            ExpressionContent?.RenderVisuals(RenderType.UpdateHeight);
            if (ReplaceContent != null)
            {
                ReplaceContent?.GenerateDisplay(true);
                ReplaceContent?.RenderVisuals(RenderType.UpdateHeight);
            }
        }

        /// <summary>
        /// Selecting highlights the first match's location inside the displayed expression, or the
        /// whole expression when Results is empty. Deselecting clears all highlight. Both paths
        /// refresh the highlight display and re-render.
        /// </summary>
        internal override void SetSelected(bool value)
        {
            base.SetSelected(value);
            if (ExpressionContent != null)
            {
                if (value)
                {
                    var highlightExpr = ExpressionContent.HighlightExpression.MathExpr;
                    if (item.Results.Count > 0)
                    {
                        // Location resolves the match within the displayed expression's own
                        // MathExpr.
                        highlightExpr = item.Results.First().Location.Get(ExpressionContent.HighlightExpression.MathExpr);
                    }
                    highlightExpr.SetHighlightProperty(1);
                    ExpressionContent.HighlightExpression.UpdateHighlightDisplay(EditType.AllReadOnly);
                    ExpressionContent.HighlightExpression.SetVisualHighlightChanged();
                    ExpressionContent.RenderVisuals(RenderType.UpdateHeight);
                }
                else
                {
                    ExpressionContent.HighlightExpression.MathExpr.ClearHighlight();
                    ExpressionContent.HighlightExpression.UpdateHighlightDisplay(EditType.AllReadOnly);
                    ExpressionContent.HighlightExpression.SetVisualHighlightChanged();
                    ExpressionContent.RenderVisuals(RenderType.UpdateHeight);
                }
            }
        }

        /// <summary>
        /// Mode is read at build time, so ReplaceContent exists only if the row was built in
        /// Replace mode.
        /// </summary>
        public void Build()
        {
            ExpressionContent = new MathExpressionContent(item.Expression, null, this);
            ExpressionContent.SetEditable(false);
            if (Mode == FindReplaceMode.Replace)
            {
                ReplaceContent = new MathExpressionContent(item.ReplaceExpression, null, this);
                ReplaceContent.SetEditable(false);
            }
            UpdateRendering();
        }

        internal override IEnumerable<FindItem> GetSelected()
        {
            // Only a checkbox that is exactly true counts, so a null value yields nothing.
            if (IsSelected == true)
            {
                yield return this.item;
            }
        }

        internal override IEnumerable<FindItem> GetAll()
        {
            // Ignores the checkbox; Replace All relies on this.
            yield return this.item;
        }

    }

}
