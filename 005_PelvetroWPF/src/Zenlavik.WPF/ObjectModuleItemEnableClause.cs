/*
 * Undoable command that turns one object clause on or off, flags the build as changed and marks
 * the owning object's definition list changed.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
   public class ObjectModuleItemEnableClause : ActionCommandContainer
   {
      public ObjectClauseContent ClauseContent;

      public bool Enabled;

      public ObjectModuleItemEnableClause(ObjectClauseContent clauseContent, bool enabled) 
         : base(ActionCommandType.ObjectModuleItemCacheClause)
      {
         ClauseContent = clauseContent;
         Enabled = enabled;
      }

      public override void Execute()
      {
         IsBuildChanged = true;

         if (Undo == null)
         {
            // Created before the assignment, so it holds the clause's previous Enabled value.
            Undo = new ObjectModuleItemEnableClause(ClauseContent, ClauseContent.Enabled) { CommandSource = CommandSource };
         }

         ClauseContent.Enabled = Enabled;

         // Looked up by the name id of the owning object item.
         var parentDef = Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(ClauseContent.Item.ObjectItem.Item.NameID);
         parentDef.Changed = true;

         Status = ActionCommandStatus.Complete;
      }
   }
}
