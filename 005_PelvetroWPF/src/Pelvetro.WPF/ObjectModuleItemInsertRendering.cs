/*
 * Adds a rendering to a rendering group's model and display and flags the owning object type as
 * changed. On its first run it prepares an undo that deletes the same rendering.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class ObjectModuleItemInsertRendering : ActionCommandContainer
    {
        public ObjectRendering RenderingItem;
        public ObjectModuleRenderingGroupContent ParentContent;
        public ObjectModuleRenderingItemContent NewItem;

        public ObjectModuleItemInsertRendering(ObjectRendering newRendering, ObjectModuleRenderingGroupContent parentContent) : base(ActionCommandType.AddRendering)
        {
            ParentContent = parentContent;
            RenderingItem = newRendering;
            // The rebuild flag and the Update result are set at construction, so they hold before
            // Execute runs.
            IsBuildChanged = true;
            Result = ActionCommandResult.Update;
        }

        public override void Execute()
        {
            ParentContent.Group.Add(RenderingItem);
            NewItem = ParentContent.AddItem(RenderingItem);

            // set changed flag for the object type
            var objectDefinitionTypes = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(NewItem.NameID);
            objectDefinitionTypes.Changed = true;

            Status = ActionCommandStatus.Success;

            if (Undo == null)
            {
                Undo = new ObjectModuleItemDeleteRendering(RenderingItem, ParentContent)
                {
                    Container = Container,
                    CommandSource = CommandSource
                };
            }
        }
    }
}
