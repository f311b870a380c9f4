/*
 * Notification for a highlight drag, with the refresh flags of a highlight change minus
 * declaration, active-content and background options.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyHighlightDrag : NotifyCommand
    {
    public bool UpdateCaretXPos { get; set; }
    public bool UpdateProperties { get; set; }

    public bool BringIntoView { get; set; } = true;
    public bool UpdateSubExpr { get; set; } = true;

    public bool ClearHighlight { get; set; }

    public NotifyHighlightDrag() : base(ActionCommandType.NotifyHighlightDrag)
      {
      SetHasChanged = false;
      }
    }
  }
