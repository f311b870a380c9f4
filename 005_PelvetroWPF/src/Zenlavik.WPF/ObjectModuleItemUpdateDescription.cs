/*
 * Undoable command that sets an object module item's description on both the underlying item and
 * its display content, then refreshes the content's properties.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
   public class ObjectModuleItemUpdateDescription : ActionCommandContainer
   {
      public ObjectModuleItemContent ItemContent;
      public string Description;

      public ObjectModuleItemUpdateDescription(ObjectModuleItemContent item, string newDescription) : base(ActionCommandType.ObjectModuleItemDescription)
      {
         ItemContent = item; 
         Description = newDescription;
      }

      public override void Execute()
      {
         if (Undo == null)
         {
            // The undo reads the description from the underlying item before the new value
            // replaces it.
            Undo = new ObjectModuleItemUpdateDescription(ItemContent, ItemContent.ObjectItem.Item.Description) { CommandSource = CommandSource };
         }

         ItemContent.ObjectItem.Item.Description = Description;
         // Both copies are written so the model and the display show the same text.
         ItemContent.Description = Description;

         ItemContent.UpdateProperties();

         Status = ActionCommandStatus.Complete;
      }
   }
}
