/*
 * Command that applies a notation ID to a target that accepts notations, and marks itself done. It
 * sets no undo command.
 */
using Zenlavik.Engine;

namespace Zenlavik.DataController
{
	public class SetNotation : ActionCommandContainer
    {
        public int NotationID;
        public IAssignedNotation Target;
        public AutocompleteSetting ShowsAutocomplete = AutocompleteSetting.Close;

        public SetNotation(IAssignedNotation target, int notationId, MemberContainer container)
            : base(ActionCommandType.SETNOTATION, container)
        {
            Target = target;
            NotationID = notationId;
        }

		public override void Execute()
		{

			// The ID is passed to the target as it stands, and no range or validity check is made
			// here.
			Target.SetNotation(NotationID);

			Status = ActionCommandStatus.DONE;
		}
	}
}
