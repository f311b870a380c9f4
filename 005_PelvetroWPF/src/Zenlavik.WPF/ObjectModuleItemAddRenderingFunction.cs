/*
 * Turns a group's rendering definition function on through ChangeRenderingDefinitionFunction(true)
 * and reports Success.
 */
namespace Zenlavik.WPF
{
    using Zenlavik.DataController;
    using Zenlavik.Engine;

    /// <summary>
    /// Adds a rendering function when no function exists in an object display.
    /// </summary>
    public class ObjectModuleItemAddRenderingFunction : ActionCommandContainer
    {
        private readonly ObjectModuleRenderingGroupContent group;

        public ObjectModuleItemAddRenderingFunction(ObjectModuleRenderingGroupContent group)
            : base(ActionCommandType.ObjectModuleItemAddRenderingFunction)
        {
            this.group = group;
        }

        public override void Execute()
        {
            group.ChangeRenderingDefinitionFunction(true);
            Status = ActionCommandStatus.Success;

            // Undo is built only on the first run; it is the delete command for the same group,
            // whose own undo is this add command again.
            if (Undo == null)
                Undo = new ObjectModuleItemDeleteRenderingFunction(group);
        }
    }
}
