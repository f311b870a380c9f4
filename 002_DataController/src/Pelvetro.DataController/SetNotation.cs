/*
 * Command that applies a notation id to a target within a member container and reports success;
 * its autocomplete setting defaults to Hide.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class SetNotation : ActionCommandContainer
    {
    public int NotationID;
    public IAssignedNotation Target;
    public AutocompleteSetting ShowsAutocomplete = AutocompleteSetting.Hide;

    public SetNotation(IAssignedNotation target, int notationId, MemberContainer container)
      : base(ActionCommandType.UpdateNotation, container)
      {
      Target = target;
      NotationID = notationId;
      }

    public override void Execute()
      {
      Target.SetNotation(NotationID);
      Status = ActionCommandStatus.Success;
      }
    }
  }
