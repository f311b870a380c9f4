/*
 * Deletes a rendering group from an object's rendering list. It removes the group's display
 * content, removes the group from the object item and deletes its definition expression from the
 * index. It then flags the object type as changed and prepares an undo that reinserts the group at
 * its old place.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class ObjectModuleItemDeleteRenderingGroup : ActionCommandContainer
    {
        public ObjectModuleRenderingContent ParentContent;
        readonly ObjectModuleRenderingGroupContent Group;

        public ObjectModuleItemDeleteRenderingGroup(ObjectModuleRenderingGroupContent group, ObjectModuleRenderingContent parentContent) : base(ActionCommandType.DeleteRenderingGroup)
        {
            Group = group;
            ParentContent = parentContent;
        }

        public override void Execute()
        {
            IsBuildChanged = true;

            // The index the group held is returned here and handed to the undo, so reinsertion
            // lands at the same position.
            int insertIndex = ParentContent.DeleteRenderingGroup(Group);
            Group.ObjectItem.RemoveRenderingGroup(Group.Group);

            Controller.IndexManager.DeleteExprFromIndexer(Group.RenderingDefinitionExpr, Container);

            // set changed flag for the object type
            int parentNameId = ParentContent.ObjectItem.Item.NameID;
            var objectDefinitionTypes = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(parentNameId);
            objectDefinitionTypes.Changed = true;

            Status = ActionCommandStatus.Success;

            if (Undo == null)
            {
                Undo = new ObjectModuleItemInsertRenderingGroup(Group, insertIndex, ParentContent)
                {
                    Container = Container,
                    CommandSource = CommandSource
                };
            }
        }
    }
}
