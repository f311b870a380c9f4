/*
 * Inserts a rendering group into an object's rendering list at a given index. One constructor
 * builds a new group from a definition expression; the other reuses an existing group content,
 * which is how a group deletion is undone. Both generate the group's display. Execute first checks
 * that no group with the same name exists. It then indexes the definition expression, inserts the
 * group into display and model at the same index, flags the object type as changed and prepares a
 * delete as its undo.
 */
using System.Windows;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class ObjectModuleItemInsertRenderingGroup : ActionCommandContainer
    {
        public ObjectModuleItem Item;
        public int InsertIndex;
        public ObjectModuleRenderingContent ParentContent;
        public ObjectModuleRenderingGroupContent NewGroup;

        public ObjectModuleItemInsertRenderingGroup(MathOnlyObj renderingDefinitionExpr, int insertIndex, ObjectModuleRenderingContent parentContent) : base(ActionCommandType.AddRenderingGroup)
        {
            Item = parentContent.ObjectItem;
            InsertIndex = insertIndex;
            ParentContent = parentContent;

            var group = new RenderingGroupDefinition(renderingDefinitionExpr);
            NewGroup = new ObjectModuleRenderingGroupContent(Item, group, ParentContent);
            NewGroup.DefinitionExpr.GenerateDisplay(true);
        }

        public ObjectModuleItemInsertRenderingGroup(ObjectModuleRenderingGroupContent group, int insertIndex, ObjectModuleRenderingContent parentContent) : base(ActionCommandType.AddRenderingGroup)
        {
            Item = parentContent.ObjectItem;
            InsertIndex = insertIndex;
            ParentContent = parentContent;
            NewGroup = group;
            NewGroup.DefinitionExpr.GenerateDisplay(true);
        }

        public override void Execute()
        {
            // Validation runs before any change, so a rejected insert needs nothing rolled back.
            if (ValidateInsert())
            {
                IsBuildChanged = true;

                Controller.IndexManager.AddExprToIndexer(NewGroup.RenderingDefinitionExpr, Container);
                ParentContent.InsertRenderingGroup(InsertIndex, NewGroup);
                Item.InsertRenderingGroup(InsertIndex, NewGroup.Group);

                // set changed flag for the object type
                int parentNameId = ParentContent.ObjectItem.Item.NameID;
                var objDefTypes = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(parentNameId);
                objDefTypes.Changed = true;

                Status = ActionCommandStatus.Success;

                if (Undo == null)
                {
                    Undo = new ObjectModuleItemDeleteRenderingGroup(NewGroup, ParentContent)
                    {
                        Container = Container,
                        CommandSource = CommandSource
                    };
                }
            }
            else
            {
                // A duplicate name leaves everything untouched and builds no undo; only the status
                // records the failure.
                Status = ActionCommandStatus.Error;
            }
        }

        private bool ValidateInsert()
        {
            // The group's name is taken from parameter 1 of its definition expression, and a
            // duplicate is reported in a message box before returning false.
            MathOnlyObj groupNameExpr = NewGroup.RenderingDefinitionExpr.Parameter(1);
            if (Item.GetGroup(groupNameExpr) != null)
            {
                string caption = "Duplicate rendering group";
                MessageBox.Show($"There is already a rendering group named {groupNameExpr.Name}.\r\n\r\n" +
                    "Each rendering group must have a unique name.", caption, MessageBoxButton.OK);
                return false;
            }

            return true;
        }
    }
}
