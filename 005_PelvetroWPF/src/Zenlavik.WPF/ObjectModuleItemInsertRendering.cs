/*
 * Three undoable commands change the renderings inside a rendering group: insert, delete and edit.
 * Each updates the model (ParentContent.Group or the ObjectRendering) and the displayed content,
 * marks the owning ObjectDefinitionTypeList as Changed, and on its first run stores its inverse as
 * Undo with the same Container and CommandSource. Insert and delete undo each other with one
 * ObjectRendering, and edit undoes itself by swapping back the previous expression.
 */
namespace Zenlavik.WPF
{
    using Zenlavik.DataController;
    using Zenlavik.Engine;
    using Zenlavik.VisualDisplay;

    /// <summary>
    /// Inserts a rendering.
    /// </summary>
    public class ObjectModuleItemInsertRendering : ActionCommandContainer
    {
        public ObjectRendering RenderingItem;
        public ObjectModuleRenderingGroupContent ParentContent;
        public ObjectModuleRenderingItemContent NewItem;


        public ObjectModuleItemInsertRendering(ObjectRendering newRendering, ObjectModuleRenderingGroupContent parentContent)
            : base(ActionCommandType.ObjectModuleItemInsertRendering)
        {
            ParentContent = parentContent;
            RenderingItem = newRendering;

            IsBuildChanged = true;
            Result = ActionCommandResult.Insert;
        }

        public override void Execute()
        {
            // The rendering is added to the model group first, then the display content creates
            // its item, whose NameID locates the definition list to flag.
            ParentContent.Group.Add(RenderingItem);
            NewItem = ParentContent.AddItem(RenderingItem);

            ObjectDefinitionTypeList objList = Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(NewItem.NameID);
            objList.Changed = true;

            Status = ActionCommandStatus.CommandSuccessful;
            if (Undo == null)
                Undo = new ObjectModuleItemDeleteRendering(RenderingItem, ParentContent)
                { Container = this.Container, CommandSource = CommandSource };
        }
    }
    /// <summary>
    /// Deletes a rendering.
    /// </summary>
    public class ObjectModuleItemDeleteRendering : ActionCommandContainer
    {
        public ObjectRendering RenderingItem;
        public ObjectModuleRenderingGroupContent ParentContent;

        public ObjectModuleItemDeleteRendering(ObjectRendering renderingItem, ObjectModuleRenderingGroupContent parentContent)
            : base(ActionCommandType.ObjectModuleItemDeleteRendering)
        {
            ParentContent = parentContent;
            RenderingItem = renderingItem;
            this.Result = ActionCommandResult.Delete;
        }

        public override void Execute()
        {
            IsBuildChanged = true;

            // Order here is model group, then the changed flag, then the display item; the list is
            // found through the parent object item's ID rather than the rendering.
            ParentContent.Group.RemoveRendering(RenderingItem);

            // Mark the object type as changed. This will force a rebuild.
            ObjectDefinitionTypeList objList = Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(ParentContent.ObjectItem.Item.ID);
            objList.Changed = true;

            ParentContent.DeleteRendering(RenderingItem);
            Status = ActionCommandStatus.CommandSuccessful;
            // The undo reinserts the very same ObjectRendering into the same group content.
            if (Undo == null)
                Undo = new ObjectModuleItemInsertRendering(RenderingItem, ParentContent)
                { Container = this.Container, CommandSource = CommandSource };
        }
    }
    /// <summary>
    /// Edits a rendering.
    /// </summary>
    public class ObjectModuleItemEditRendering : ActionCommandContainer
    {
        public MathOnlyObj NewRendering;
        public ObjectRendering RenderingItem;
        public ObjectModuleRenderingItemContent ParentContent;

        public ObjectModuleItemEditRendering(ObjectRendering rendering, MathOnlyObj newRendering, ObjectModuleRenderingItemContent parentContent)
            : base(ActionCommandType.ObjectModuleItemEditRendering)
        {
            NewRendering = newRendering;
            RenderingItem = rendering;
            ParentContent = parentContent;
        }

        public override void Execute()
        {
            IsBuildChanged = true;

            // The current generator expression is read before UpdateRendering replaces it, so the
            // undo can restore it.
            MathOnlyObj existingExpr = RenderingItem.RenderingGeneratorExpression;

            // Update the object rendering with the new rendering
            RenderingItem.UpdateRendering(NewRendering);

            // Mark the object type as changed. This will force a rebuild.
            ObjectDefinitionTypeList objList = Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(ParentContent.NameID);
            objList.Changed = true;

            ParentContent.UpdateRendering();

            Status = ActionCommandStatus.CommandSuccessful;
            // The undo is another edit with the old expression as NewRendering; running it records
            // the expression it replaces as its own undo.
            if (Undo == null)
                Undo = new ObjectModuleItemEditRendering(RenderingItem, existingExpr, ParentContent)
                { Container = this.Container, CommandSource = CommandSource };
        }

        /// <summary>
        /// Collects every problem rather than stopping at the first, so the returned
        /// ChangeValidInfo can hold several errors; with no problems nothing is added to it.
        /// </summary>
        public ChangeValidInfo ValidateRendering(string renderingName, MathObj editedObject)
        {
            ChangeValidInfo result = new ChangeValidInfo();

            if (NameManager.ValidName(renderingName) is IErrorMessage error)
                result.Add(error);

            MathDispObj firstObj = null;
            // An object with no OffsetObj is not attached to another; the first such object is
            // accepted and each further one adds the same connection error, so three unattached
            // objects give two identical errors.
            foreach (MathDispObj dispObj in editedObject)
            {
                if (dispObj.OffsetObj == null)
                {
                    if (firstObj == null)
                        firstObj = dispObj;
                    else
                        result.Add(new ErrorMessage($"All of the objects in the rendering have to be connected to each other.  " +
                            "Select \"Connections\" to see how the components are connected"));
                }
            }

            // The name "Default" with an empty group skips both checks; otherwise a centerline and
            // at least one member are required. Example: "Side", empty group, no centerline gives
            // two errors; "Default" with one member and no centerline gives one.
            if (renderingName != "Default" || editedObject.Group.Count > 0)
            {
                if (editedObject.CenterLineObj == null)
                    result.Add(new ErrorMessage($"There must be a centerline object in the rendering"));

                if (editedObject.Group.Count == 0)
                {
                    result.Add(new ErrorMessage($"There must be at least one parameter or one symbol in the rendering"));
                }
            }

            return result;
        }

    }
}
