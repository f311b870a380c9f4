/*
 * Leaf node for a single match. It wraps a FindItem and shows its expression, plus the replacement
 * in Replace mode, as read-only math content. Selecting it in the tree highlights the match
 * location. Removed follows the item's Replaced flag, so parent nodes prune the leaf after a
 * replacement. Build creates the display content and has to run before that content exists; until
 * then UpdateRendering skips the missing parts.
 */
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
	public class FindResultsItemExpression : FindResultsItemContent
	{
		public MathExpressionContent ExpressionContent;
		public MathExpressionContent ReplaceContent;

		private readonly FindItem item;
		public override string Name
		{
			get
			{
				return "xx";
			}
		}
		public MathOnlyObj GoToExpr
		{
			get
			{
				return item.GoToExpr;
			}
		}

		public override bool Removed
		{
			get
			{
				return item.Replaced;
			}
		}

		public override bool RenderingChanged
		{
			get
			{
				return ExpressionContent.RenderingChanged || (ReplaceContent != null && ReplaceContent.RenderingChanged);
			}
		}

		public FindResultsItemExpression(FindItem item, FindReplaceMode mode, ContentBase parentContent) : base(mode, parentContent)
		{
			this.item = item;
			ViewModel = new FindResultsItemExpressionViewModel(this);
			ImageSource = UICommon.GetImageString(ImageType.GreenCheck);
		}

		public override void UpdateRendering()
		{
			base.UpdateRendering();
			ExpressionContent?.GenerateDisplay(true);
			ExpressionContent?.RenderVisuals(RenderType.Background);
			ReplaceContent?.GenerateDisplay(true);
			ReplaceContent?.RenderVisuals(RenderType.Background);
		}

		internal override void SetSelected(bool value)
		{
			base.SetSelected(value);
			if (ExpressionContent != null)
			{
				#region Highlight Expression
				if (value)
				{
					MathOnlyObj expr = ExpressionContent.HighlightExpression.MathExpr;
					// Highlights the first result's location inside the expression if there is
					// one; otherwise the whole expression is highlighted.
					if (item.Results.Count > 0)
					{
						expr = item.Results.First().Location.Get(ExpressionContent.HighlightExpression.MathExpr);
					}

					expr.SetHighlightProperty(1);
					ExpressionContent.HighlightExpression.UpdateHighlightDisplay(EditType.Expression);
					ExpressionContent.HighlightExpression.SetVisualHighlightChanged();
					ExpressionContent.RenderVisuals(RenderType.Background);
				}
				else
				{
					// Deselecting clears the highlight and re-renders, matching the steps used
					// when highlighting.
					ExpressionContent.HighlightExpression.MathExpr.ClearHighlight();
					ExpressionContent.HighlightExpression.UpdateHighlightDisplay(EditType.Expression);
					ExpressionContent.HighlightExpression.SetVisualHighlightChanged();
					ExpressionContent.RenderVisuals(RenderType.Background);
				}
				#endregion
			}
		}

		public void Build()
		{
			ExpressionContent = new MathExpressionContent(item.Expression, null, this);
			ExpressionContent.SetEditable(false);

			// The replacement view is built only if Mode is Replace at the time Build runs.
			if (Mode == FindReplaceMode.Replace)
			{
				ReplaceContent = new MathExpressionContent(item.ReplaceExpression, null, this);
				ReplaceContent.SetEditable(false);
			}
			UpdateRendering();
		}

		internal override IEnumerable<FindItem> GetSelected()
		{
			// Only a fully checked leaf contributes its match.
			if (IsSelected == true)
			{
				yield return item;
			}
		}

		internal override IEnumerable<FindItem> GetAll()
		{
			// Ignores the checkbox, so Replace All includes this match.
			yield return item;
		}
	}
}
