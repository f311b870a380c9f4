/*
 * Sets an object definition's description on both the model item and its display content, then
 * refreshes the displayed properties.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class ObjectModuleItemUpdateDescription : ActionCommandContainer
    {
        public ObjectModuleItemContent ItemContent;
        public string Description;

        public ObjectModuleItemUpdateDescription(ObjectModuleItemContent item, string newDescription) : base(ActionCommandType.ObjectModuleItemUpdateDescription)
        {
            ItemContent = item;
            Description = newDescription;
        }

        public override void Execute()
        {
            // setup the Undo
            if (Undo == null)
            {
                // The undo is created before the assignment so it holds the old description, and
                // undoing runs this same command with that text.
                IActionCommand undo = new ObjectModuleItemUpdateDescription(ItemContent, ItemContent.ObjectItem.Item.Description)
                {
                    CommandSource = CommandSource
                };
                Undo = undo;
            }

            // Both copies are written so the model and the display show the same text.
            ItemContent.ObjectItem.Item.Description = Description;
            ItemContent.Description = Description;
            ItemContent.UpdateProperties();

            Status = ActionCommandStatus.Success;
        }
    }
}
