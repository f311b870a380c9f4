/*
 * Undoable command that sets the clauses-enabled flag of one object module item, flags the build
 * as changed and marks that item's definition list changed.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
   public class ObjectModuleItemEnableClauses : ActionCommandContainer
   {
      public ObjectModuleItemContent ItemContent;

      public bool Enabled;

      public ObjectModuleItemEnableClauses(ObjectModuleItemContent itemContent, bool enabled) 
         : base(ActionCommandType.ObjectModuleItemCacheClause)
      {
         ItemContent = itemContent;
         Enabled = enabled;
      }

      public override void Execute()
      {
         IsBuildChanged = true;

         if (Undo == null)
         {
            // Captures ClausesEnabled before it is overwritten, so running the undo restores it.
            Undo = new ObjectModuleItemEnableClauses(ItemContent, ItemContent.ClausesEnabled) { CommandSource = CommandSource };
         }

         ItemContent.ClausesEnabled = Enabled;

         // The list is found through the item's name id.
         var parentDef = Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(ItemContent.ObjectItem.Item.NameID);
         parentDef.Changed = true;

         Status = ActionCommandStatus.Complete;
      }
   }
}
