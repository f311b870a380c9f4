/*
 * Represents one result line in the reference search panel: an expression with its highlight
 * cleared, an index label and a Selected flag. Left clicks toggle Selected, or with Shift hand the
 * line to the parent panel for range highlighting. Opening the context menu records the line as
 * the parent's SelectedItem so Search on ID knows which line to use.
 */
using Zenlavik.Core;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlavik.WPF
{
   
	public class ReferenceSearchExpressionContent : MathExpressionContent
	{

		public string Index { get; }
		public bool Selected { get; private set; }

		public override EditType EditMode
		{
			get { return EditType.MathObject; }
		}


		public ReferenceSearchExpressionContent(MathOnlyObj expr, string index, ContentBase parentContent) : base(parentContent)
		{

			MathOnlyObj expression = new MathOnlyObj(expr);
			expression.ClearHighlight();
			Index = index;
			HighlightExpression = new SymExpression(expression);

			// All lines share the one static context menu instance.
			menu = ReferenceSearchContextMenu.Menu;
			ViewModel = new ReferenceSearchExpressionViewModel(this)
			{
				CurrentMenu = menu
			};

			SubExpr = HighlightExpression;
			GenerateDisplay(true);
			RenderVisuals(RenderType.Paint);

		}

		internal override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
			if(ParentContent as ReferenceSearchContent is ReferenceSearchContent parent)
            {
				parent.SelectedItem = this;
            }

			base.ContextMenuOpening(sender, e);
		}

		/// <summary>
		/// Only the left button is handled, and it is marked handled on both press and release.
		/// Selection changes happen on release. With Alt or other combinations the release only
		/// sets focus.
		/// </summary>
		internal override void ProcessMouseClick(ContentClickInfo info)
		{
			if (info.Button == ClickButton.Left)
			{
				if (info.Direction == ClickDirection.Up)
				{
                    if (ParentContent.ViewModel is KeyViewModelBase vm)
                    {
						UICommon.SetFocus(vm);
                    }

					if (info.Modifiers == ModifierKeys.Shift)
					{
						((ReferenceSearchContent)ParentContent).ShiftHighlight(this);
					}
					else if (info.Modifiers == ModifierKeys.None || info.Modifiers == ModifierKeys.Control)
					{
						SetHighlight(!Selected);
					}
				}
				info.Handled = true;
			}	
		}

		/// <summary>
		/// Raising Background makes the view model recompute the line's brush from Selected.
		/// </summary>
		internal void SetHighlight(bool highlight)
		{
			Selected = highlight;
			ViewModel.OnPropertyChanged("Background");
		}

		
	}
}
