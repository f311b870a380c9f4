/*
 * Removes a rendering group from both the displayed rendering content and the object item, drops
 * its definition expression from the indexer, and flags the object's definition list as changed.
 * The position returned by the content removal feeds the undo, which reinserts the same group
 * content there.
 */
namespace Zenlavik.WPF
{
    using Zenlavik.DataController;
    using Zenlavik.Engine;

    /// <summary>
    /// Deletes a group from a rendering.
    /// </summary>
    public class ObjectModuleItemDeleteRenderingGroup : ActionCommandContainer
    {
        public ObjectModuleRenderingContent ParentContent;
        readonly ObjectModuleRenderingGroupContent Group;

        public ObjectModuleItemDeleteRenderingGroup(ObjectModuleRenderingGroupContent group, ObjectModuleRenderingContent parentContent)
            : base(ActionCommandType.ObjectModuleItemDeleteRenderingGroup)
        {
            Group = group;
            ParentContent = parentContent;
        }

        public override void Execute()
        {
            IsBuildChanged = true;
            // The returned position is kept so the undo can put the group back where it was.
            int index = ParentContent.DeleteRenderingGroup(Group);
            Group.ObjectItem.RemoveRenderingGroup(Group.Group);

            Controller.IndexManager.DeleteExprFromIndexer(Group.RenderingDefinitionExpr);

            // Mark the object type as changed. This will force a rebuild.
            ObjectDefinitionTypeList objList = Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(ParentContent.ObjectItem.Item.ID);
            objList.Changed = true;

            Status = ActionCommandStatus.CommandSuccessful;
            // The undo shares this command's Container and CommandSource, so reinsertion indexes
            // the expression under the same container.
            if (Undo == null)
                Undo = new ObjectModuleItemInsertRenderingGroup(Group, index, ParentContent)
                { Container = this.Container, CommandSource = CommandSource };
        }
    }
}
