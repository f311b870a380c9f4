/*
 * Removes a clause from an object definition's function and from the item's displayed clause list.
 * It then removes the clause expression from the index, flags the object type as changed and
 * prepares an insert at the same index as its undo.
 */
using System.Collections.Generic;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class ObjectModuleItemRemoveClause : ActionCommandContainer
    {
        public ObjectModuleItemContent ParentContent;
        public ObjectClauseContent ClauseContent;
        public int DeleteIndex;
        
        public ObjectModuleItemRemoveClause(ObjectClauseContent clauseContent, ObjectModuleItemContent parentContent) : base(ActionCommandType.ObjectModuleItemDeleteClause)
        {
            ClauseContent = clauseContent;
            ParentContent = parentContent;
        }

        public override void Execute()
        {
            // Only an enabled clause marks a rebuild; removing a disabled one leaves the build
            // flag unchanged.
            if (ClauseContent.Enabled)
                IsBuildChanged = true;

            // remove expression from object 
            DeleteIndex = ParentContent.ObjectItem.Item.Function.Remove(ClauseContent.Clause);
            if (ParentContent.ObjectItem.Item.Function.Count == 0)
            {
                // An empty function is set to null and the item is highlighted; the insert command
                // recreates the function when a clause is added back.
                ParentContent.ObjectItem.Item.Function = null;
                ParentContent.SetHighlight();
            }

            // remove clause from content
            ParentContent.DeleteClause(DeleteIndex);

            // remove the expression from the indexer
            Controller.IndexManager.DeleteExprFromIndexer(ClauseContent.Clause.Clause, Container);

            // set changed flag for the object type
            int parentNameId = ParentContent.ObjectItem.Item.NameID;
            var objectDefinitionTypes = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(parentNameId);
            objectDefinitionTypes.Changed = true;

            // setup the Undo
            if (Undo == null)
            {
                IActionCommand undo = new ObjectModuleItemInsertClause(ClauseContent, DeleteIndex, ParentContent)
                {
                    CommandSource = CommandSource
                };
                Undo = undo;
            }

            Status = ActionCommandStatus.Success;
        }
    }
}
