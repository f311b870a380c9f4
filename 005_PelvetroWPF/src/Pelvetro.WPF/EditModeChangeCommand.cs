/*
 * Records a switch from one edit mode to another as an undoable command; Execute only reports
 * success and, when HasUndo is set, builds the reverse command.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
  public class EditModeChangeCommand : ActionCommandContainer
  {
    private readonly EditType oldEditMode;

    public EditType EditMode { get; }

    public EditModeChangeCommand(EditType oldEditMode, EditType newEditMode, bool newUndoGroup, bool hasUndo = true) : base (ActionCommandType.SetEditMode)
    {
      this.oldEditMode = oldEditMode;
      EditMode = newEditMode;
      NewUndoGroup = newUndoGroup;
      HasUndo = hasUndo;
      SetHasChanged = false;
    }

    public override void Execute()
    {
      Status = ActionCommandStatus.Success;
      if (HasUndo && Undo == null)
      {
        // The undo swaps the two modes and keeps NewUndoGroup, and its hasUndo defaults to true,
        // so running it builds a swap-back undo of its own.
        Undo = new EditModeChangeCommand(EditMode, oldEditMode, NewUndoGroup) { CommandSource = CommandSource };
      }
    }
  }
}
