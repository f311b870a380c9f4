/*
 * Base for notifications: they are successful from creation, have no undo, leave the changed flag
 * alone and do nothing on Execute.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyCommand : ActionCommandBase
    {
    public NotifyCommand(ActionCommandType command) : base(command)
      {
      Processing = ActionCommandProcessing.Notification;
      Result = ActionCommandResult.NoAction;
      Status = ActionCommandStatus.Success;

      NewUndoGroup = false;
      SetHasChanged = false;
      HasUndo = false;
      }

    public override void Execute()
      {
      }
    }
  }
