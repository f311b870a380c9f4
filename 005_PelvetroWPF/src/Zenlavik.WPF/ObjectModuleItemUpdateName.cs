/*
 * Rename command for an object module item. ValidRename checks the new name, and ExecuteRename
 * re-indexes the object under that name and returns, as the undo, a rename back to the old name.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
   public class ObjectModuleItemUpdateName : ActionCommandRename
   {
      public int OriginalNameId { get; private set; }

      public ObjectModuleItemContent ItemContent;

      public ObjectModuleItemUpdateName(ObjectModuleItemContent itemContent, string newName) : base(ActionCommandType.ObjectModuleItemUpdateName, newName)
      {
         ItemContent = itemContent; 
      }

      protected override IActionCommand ExecuteRename()
      {
         IsBuildChanged = true;

         var obj = ItemContent.ObjectItem;
         // Built from the current name before the rename takes place, so running it renames back.
         var undo = new ObjectModuleItemUpdateName(ItemContent, obj.Item.Name) { Container = Container, CommandSource = CommandSource };

         // Recorded before the rename so the previous id stays readable afterwards.
         OriginalNameId = obj.Item.NameID;

         // The object leaves the indexer before the rename and re-enters after it, so its entry
         // matches the new name.
         Controller.IndexManager.DeleteObjectFromIndexer(obj);
         ItemContent.Rename(NewName);
         Controller.IndexManager.AddObjectToIndexer(obj, Container, Owner);

         // Looked up with the name id that the rename produced.
         var parentDef = Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(ItemContent.ObjectItem.Item.NameID);
         parentDef.Changed = true;

         Status = ActionCommandStatus.Complete;

         return undo;
      }

      protected override ChangeValidInfo ValidRename()
      {
         ChangeValidInfo validInfo = new ChangeValidInfo();

         // A ChangeValidInfo with nothing added means the new name passed.
         var error = NameManager.ValidName(NewName, MemberType.ObjectItem);
         if (error != null)
            validInfo.Add(error);

         return validInfo;
      }
   }
}
