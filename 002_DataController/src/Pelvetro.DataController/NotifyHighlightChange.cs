/*
 * Notification that the highlight changed, with flags saying what to refresh. Bring-into-view,
 * sub-expression and active-content updates default on; the other flags default off.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyHighlightChange : NotifyCommand
    {
    public bool UpdateCaretXPos { get; set; }
    public bool UpdateProperties { get; set; }
    public bool UpdateDeclarations { get; private set; }

    public bool BringIntoView { get; set; } = true;
    public bool UpdateSubExpr { get; set; } = true;

    public bool ClearHighlight { get; set; }
    public bool UpdateActiveContent { get; set; } = true;
    public bool BackgroundRendering { get; set; }

    public NotifyHighlightChange(bool updateDeclarations = false) : base(ActionCommandType.NotifyHighlightChange)
      {
      SetHasChanged = false;
      UpdateDeclarations = updateDeclarations;
      }

    /// <summary>
    /// Accepts any command type with the same flags, but declaration updates are always off.
    /// </summary>
    public NotifyHighlightChange(ActionCommandType cmdType) : base(cmdType)
      {
      SetHasChanged = false;
      UpdateDeclarations = false;
      }

    }
  }
