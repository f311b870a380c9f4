/*
 * Removes one rendering from a rendering group, both from the group's model and from its displayed
 * content, and flags the owning object type as changed. Its undo reinserts the same rendering
 * object into the same group.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class ObjectModuleItemDeleteRendering : ActionCommandContainer
    {
        public ObjectRendering RenderingItem;
        public ObjectModuleRenderingGroupContent ParentContent;

        public ObjectModuleItemDeleteRendering(ObjectRendering renderingItem, ObjectModuleRenderingGroupContent parentContent) : base(ActionCommandType.DeleteRendering)
        {
            ParentContent = parentContent;
            RenderingItem = renderingItem;
            // The result is fixed at Update when the command is built, before Execute runs.
            Result = ActionCommandResult.Update;
        }

        public override void Execute()
        {
            IsBuildChanged = true;

            ParentContent.Group.RemoveRendering(RenderingItem);

            // set changed flag for the object type
            var objectDefinitionTypes = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(ParentContent.ObjectItem.Item.NameID);
            objectDefinitionTypes.Changed = true;

            ParentContent.DeleteRendering(RenderingItem);

            Status = ActionCommandStatus.Success;

            if (Undo == null)
            {
                // The undo reuses the removed RenderingItem reference, so reinsertion restores
                // that same object.
                Undo = new ObjectModuleItemInsertRendering(RenderingItem, ParentContent)
                {
                    Container = Container,
                    CommandSource = CommandSource
                };
            }
        }
    }
}
