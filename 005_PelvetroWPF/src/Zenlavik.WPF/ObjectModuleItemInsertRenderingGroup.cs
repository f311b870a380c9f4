/*
 * Inserts a rendering group at a given index of a rendering, after checking that no group on the
 * object item already uses the new group's name. Either constructor prepares the group content and
 * generates its display; Execute then indexes the definition expression under this command's
 * Container, inserts into the display content and the object item at the same index, and flags the
 * definition list as changed. A duplicate name shows a message box and ends with CommandException
 * and no undo.
 */
namespace Zenlavik.WPF
{
    using Zenlavik.DataController;
    using Zenlavik.Engine;
    using Zenlavik.VisualDisplay;

    /// <summary>
    /// Inserts a group into a rendering.
    /// </summary>
    public class ObjectModuleItemInsertRenderingGroup : ActionCommandContainer
    {
        public ObjectModuleItem Item;
        public int InsertIndex;
        public ObjectModuleRenderingContent ParentContent;
        public ObjectModuleRenderingGroupContent NewGroup;

        /// <summary>
        /// Builds a new RenderingGroupDefinition and its content from a definition expression.
        /// </summary>
        public ObjectModuleItemInsertRenderingGroup(MathOnlyObj renderingDefinitionExpr, int insertIndex, ObjectModuleRenderingContent parentContent)
            : base(ActionCommandType.ObjectModuleItemInsertRenderingGroup)
        {
            Item = parentContent.ObjectItem;
            InsertIndex = insertIndex;
            ParentContent = parentContent;

            RenderingGroupDefinition group = new RenderingGroupDefinition(renderingDefinitionExpr);
            NewGroup = new ObjectModuleRenderingGroupContent(Item, group, ParentContent);

            // Create a representative expression for the rendering. This expression does not get saved.
            NewGroup.DefinitionExpr.GenerateDisplay(true);
        }

        /// <summary>
        /// Reuses existing group content, as the undo of a group delete does, so the same content
        /// returns to its old place.
        /// </summary>
        public ObjectModuleItemInsertRenderingGroup(ObjectModuleRenderingGroupContent group, int insertIndex, ObjectModuleRenderingContent parentContent)
            : base(ActionCommandType.ObjectModuleItemInsertRenderingGroup)
        {
            Item = parentContent.ObjectItem;
            InsertIndex = insertIndex;
            ParentContent = parentContent;
            NewGroup = group;

            // Create a representative expression for the rendering. This expression does not get saved.
            NewGroup.DefinitionExpr.GenerateDisplay(true);
        }

        public override void Execute()
        {
            if (ValidateInsert())
            {
                IsBuildChanged = true;

                Controller.IndexManager.AddExprToIndexer(NewGroup.RenderingDefinitionExpr, this.Container);

                // Display content and the binary item get the same InsertIndex so the two lists
                // stay in step.
                ParentContent.InsertRenderingGroup(InsertIndex, NewGroup);

                // The binary item in the ObjectDefinition
                Item.InsertRenderingGroup(InsertIndex, NewGroup.Group);

                ObjectDefinitionTypeList objList = Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(ParentContent.ObjectItem.Item.ID);
                objList.Changed = true;

                Status = ActionCommandStatus.CommandSuccessful;
                if (Undo == null)
                    Undo = new ObjectModuleItemDeleteRenderingGroup(NewGroup, ParentContent)
                    { Container = this.Container, CommandSource = CommandSource };
            }
            else
                Status = ActionCommandStatus.CommandException;
        }

        bool ValidateInsert()
        {
            // Parameter 1 of the definition expression is the group name; a non-null GetGroup
            // result means that name is already taken.
            MathOnlyObj newItemName = NewGroup.RenderingDefinitionExpr.Parameter(1);
            RenderingGroupDefinition existingGroup = Item.GetGroup(newItemName);
            if (existingGroup != null)
            {
                string title = "Duplicate rendering group";
                string message = $"There is already a rendering group named {newItemName.Name}.\r\n\r\n" +
                    "Each rendering group must have a unique name.";
                // Shows a modal OK box; the command stops here and nothing is changed.
                System.Windows.MessageBox.Show(message, title, System.Windows.MessageBoxButton.OK);
                return false;
            }
            return true;
        }
    }
}
