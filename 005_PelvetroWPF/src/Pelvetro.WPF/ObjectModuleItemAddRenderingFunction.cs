/*
 * Two mirrored commands switch the rendering definition function of a rendering group on or off
 * through ChangeRenderingDefinitionFunction. Each builds the other as its undo, so repeated undo
 * and redo keep toggling the same group.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class ObjectModuleItemAddRenderingFunction : ActionCommandContainer
    {
        readonly ObjectModuleRenderingGroupContent group;

        public ObjectModuleItemAddRenderingFunction(ObjectModuleRenderingGroupContent group) : base(ActionCommandType.ObjectModuleItemAddRenderingFunction)
        {
            this.group = group;
        }

        public override void Execute()
        {
            group.ChangeRenderingDefinitionFunction(true);
            Status = ActionCommandStatus.Complete;

            // The delete command built here turns the function back off on the same group.
            if (Undo == null)
                Undo = new ObjectModuleItemDeleteRenderingFunction(group);
        }
    }

    public class ObjectModuleItemDeleteRenderingFunction : ActionCommandContainer
    {
        readonly ObjectModuleRenderingGroupContent group;

        public ObjectModuleItemDeleteRenderingFunction(ObjectModuleRenderingGroupContent group) : base(ActionCommandType.ObjectModuleItemDeleteRenderingFunction)
        {
            this.group = group;
        }

        public override void Execute()
        {
            group.ChangeRenderingDefinitionFunction(false);
            Status = ActionCommandStatus.Complete;

            // Undone by re-adding the function to the same group.
            if (Undo == null)
                Undo = new ObjectModuleItemAddRenderingFunction(group);
        }
    }
}
