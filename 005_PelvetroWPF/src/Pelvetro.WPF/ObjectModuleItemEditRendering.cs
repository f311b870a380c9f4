/*
 * Replaces the generator expression of one rendering, flags the object type as changed and
 * refreshes the rendering's display. The undo is the same command with the old expression, so undo
 * and redo swap the two expressions back and forth. It also validates an edited rendering's name
 * and layout.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class ObjectModuleItemEditRendering : ActionCommandContainer
    {
        public MathOnlyObj NewRendering;
        public ObjectRendering RenderingItem;
        public ObjectModuleRenderingItemContent ParentContent;

        public ObjectModuleItemEditRendering(ObjectRendering rendering, MathOnlyObj newRendering, ObjectModuleRenderingItemContent parentContent) : base(ActionCommandType.UpdateEditRendering)
        {
            NewRendering = newRendering;
            RenderingItem = rendering;
            ParentContent = parentContent;
        }

        public override void Execute()
        {
            IsBuildChanged = true;

            // Read before UpdateRendering replaces it, so the undo can restore it.
            MathOnlyObj oldRendering = RenderingItem.RenderingGeneratorExpression;
            RenderingItem.UpdateRendering(NewRendering);

            // set changed flag for the object type
            var objectDefinitionTypes = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(ParentContent.NameID);
            objectDefinitionTypes.Changed = true;

            ParentContent.UpdateRendering();

            Status = ActionCommandStatus.Success;

            if (Undo == null)
            {
                Undo = new ObjectModuleItemEditRendering(RenderingItem, oldRendering, ParentContent)
                {
                    Container = Container,
                    CommandSource = CommandSource
                };
            }
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first: the name check, the connection
        /// check and the required-object check can all add messages.
        /// </summary>
        public ChangeValidInfo ValidateRendering(string renderingName, MathObj editedObject)
        {
            ChangeValidInfo results = new ChangeValidInfo();

            IErrorMessage msg = NameManager.ValidName(renderingName);
            if (msg != null) results.Add(msg);

            // connections check
            MathDispObj pivot = null;
            // The first object with no OffsetObj is taken as the pivot; every further unconnected
            // object adds an error, so three unconnected objects give two identical messages.
            foreach (MathDispObj obj in editedObject)
            {
                if (obj.OffsetObj == null)
                {
                    if (pivot == null)
                        pivot = obj;
                    else
                        results.Add(new ErrorMessage(string.Format("All of the objects in the rendering have to be " +
                                                                   "connected to each other.  Select \"Connections\" to " +
                                                                   "see how the components are connected", renderingName)));
                }
            }

            // required objects check
            if (renderingName != "Default" || editedObject.Group.Count > 0)
            {
                if (editedObject.CenterLineObj == null)
                    results.Add(new ErrorMessage(string.Format("There must be a centerline object in the rendering", renderingName)));

                if (editedObject.Group.Count == 0)
                    results.Add(new ErrorMessage("There must be at least one parameter or one symbol in the rendering"));
            }

            return results;
        }
    }
}
