/*
 * Turns a group's rendering definition function off through
 * ChangeRenderingDefinitionFunction(false) and reports Success.
 */
namespace Zenlavik.WPF
{
    using Zenlavik.DataController;
    using Zenlavik.Engine;

    /// <summary>
    /// Removes a rendering function when one exists in an object display.
    /// </summary>
    public class ObjectModuleItemDeleteRenderingFunction : ActionCommandContainer
    {
        private readonly ObjectModuleRenderingGroupContent group;

        public ObjectModuleItemDeleteRenderingFunction(ObjectModuleRenderingGroupContent group)
            : base(ActionCommandType.ObjectModuleItemDeleteRenderingFunction)
        {
            this.group = group;
        }

        public override void Execute()
        {
            group.ChangeRenderingDefinitionFunction(false);
            Status = ActionCommandStatus.Success;

            // Undo is built only on the first run; it is the add command for the same group, whose
            // own undo is this delete command again.
            if (Undo == null)
                Undo = new ObjectModuleItemAddRenderingFunction(group);
        }
    }
}
