/*
 * Inserts a clause into an object definition's function and into the item's displayed clause list.
 * Built with only the parent, it creates a new highlighted template clause at index 0. Built with
 * an existing clause and index, it reinserts that clause, which is how the remove-clause undo
 * restores it. The clause expression is indexed, the object type is flagged as changed, and the
 * undo removes the clause again.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class ObjectModuleItemInsertClause : ActionCommandContainer
    {
        public int InsertIndex;
        public ObjectModuleItemContent ParentContent;
        public ObjectClauseContent ClauseContent;

        public ObjectModuleItemInsertClause(ObjectModuleItemContent parentContent) : base(ActionCommandType.ObjectModuleItemInsertClause)
        {
            ClauseContent = null;
            InsertIndex = 0;
            ParentContent = parentContent;
        }

        public ObjectModuleItemInsertClause(ObjectClauseContent clauseContent, int index, ObjectModuleItemContent parentContent) : base(ActionCommandType.ObjectModuleItemInsertClause)
        {
            ClauseContent = clauseContent;
            InsertIndex = index;
            ParentContent = parentContent;
        }


        public override void Execute()
        {
            IsBuildChanged = true;

            ObjectClause newClause;
            // Highlight is cleared on the parent first, so only the new template carries the
            // highlight set with SetHighlightProperty(1).
            if (ClauseContent == null)   // construct new clause
            {
                ParentContent.ClearHighlight();
                MathOnlyObj clauseExpr = ObjectFunction.GenerateTemplate(ParentContent.ObjectItem.Item);
                clauseExpr.SetHighlightProperty(1);
                newClause = new ObjectClause(clauseExpr);
                ClauseContent = new ObjectClauseContent(newClause, ParentContent);
            }
            else  // insert the clause
            {
                newClause = ClauseContent.Clause;
            }

            // insert expression into object definition
            if (ParentContent.ObjectItem.Item.Function == null)
                ParentContent.ObjectItem.Item.Function = new ObjectFunction(ParentContent.ObjectItem.Item.NameID);
            // Model and display are given the same index so their clause order stays aligned.
            ParentContent.ObjectItem.Item.Function.Insert(InsertIndex, newClause);

            // insert clause into item content
            ParentContent.InsertClause(ClauseContent, InsertIndex);

            // add the expression to the index
            Controller.IndexManager.AddExprToIndexer(ClauseContent.Clause.Clause, Container);

            // set changed flag for the object type
            int parentNameId = ParentContent.ObjectItem.Item.NameID;
            var objectDefinitionTypes = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(parentNameId);
            objectDefinitionTypes.Changed = true;

            // setup the Undo
            if (Undo == null)
            {
                // The undo holds the ClauseContent created or reused above, so a redo after undo
                // inserts the same clause object.
                IActionCommand undo = new ObjectModuleItemRemoveClause(ClauseContent, ParentContent)
                {
                    CommandSource = CommandSource
                };
                Undo = undo;
            }

            Status = ActionCommandStatus.Success;
        }
    }
}
