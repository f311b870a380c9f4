/*
 * Shows one read-only line in a reference-search list and tracks whether it is selected,
 * announcing each change as a Background update on its view model. A left click toggles the
 * selection; with Shift it asks the parent to highlight a range instead. Opening the line's
 * context menu records it as the parent's SelectedItem.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
  public class ReferenceSearchExpressionContent : MathExpressionContent
  {
    public string Index { get;}
    public bool Selected { get; private set; }
    public override EditType EditMode { get { return EditType.Unchanged; } }

    /// <summary>
    /// Highlights are cleared on the object built from expr. SubExpr is set before GenerateDisplay
    /// and RenderVisuals, so the line is drawn at once.
    /// </summary>
    public ReferenceSearchExpressionContent(MathOnlyObj expr, string index, SymContextMenu itemMenu, ContentBase parentContent) : base(parentContent)
    {
      MathOnlyObj copyExpr = new MathOnlyObj(expr);
      copyExpr.ClearHighlight();
      Index = index;
      HighlightExpression = new SymExpression(copyExpr);
      menu = itemMenu;
      ViewModel = new ReferenceSearchExpressionViewModel(this) { CurrentMenu = menu };

      SubExpr = HighlightExpression;
      GenerateDisplay(true);
      RenderVisuals(RenderType.Immediate);
    }

    internal override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      if(ParentContent as ReferenceSearchContent is ReferenceSearchContent p)
        p.SelectedItem = this;
      base.ContextMenuOpening(sender, e);
    }

    /// <summary>
    /// Only the left button's release acts. Shift wins over other modifiers, plain or Ctrl clicks
    /// toggle Selected, and other combinations such as Alt do nothing. Left presses and releases
    /// are both marked handled; other buttons are not.
    /// </summary>
    internal override void ProcessMouseClick(ContentClickInfo info)
    {
      if (info.Button == ClickButton.Left)
      {
        if (info.Direction == ClickDirection.Up)
        {
          View.Focus();
          if ((info.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            (ParentContent as ReferenceSearchContent).ShiftHighlight(this);
          else if(info.Modifiers == ModifierKeys.None || info.Modifiers == ModifierKeys.Control)
          {
            Selected = !Selected;
            if(Selected)
              SetHighlight();
            else
              ClearHighlight();
          }
        }
        info.Handled = true;
      }
      return;
    }
    /// <summary>
    /// excludedItems is not used; only this line's Selected flag is cleared.
    /// </summary>
    internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
    {
      Selected = false;
      ViewModel.OnPropertyChanged("Background");
      return;
    }

    internal override void SetHighlight()
    {
      Selected = true;
      ViewModel.OnPropertyChanged("Background");
      return;
    }
  }
}
