/*
 * Two commands turn clauses of an object definition on or off. One sets a single clause's Enabled
 * flag, and the other sets the item's ClausesEnabled flag. Each marks a rebuild, flags the owning
 * object type as changed, and uses itself with the previous flag value as its undo.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class ObjectModuleItemEnableClause : ActionCommandContainer
    {
        public bool Enabled;
        public ObjectClauseContent ClauseContent;

        public ObjectModuleItemEnableClause(ObjectClauseContent clauseContent, bool enabled) : base(ActionCommandType.ObjectModuleItemEnableClause)
        {
            ClauseContent = clauseContent;
            Enabled = enabled;
        }

        public override void Execute()
        {
            IsBuildChanged = true;

            // setup the Undo
            if (Undo == null)
            {
                // The undo is built before the assignment below so it captures the clause's
                // current flag; built afterwards it would reapply the new value.
                IActionCommand undo = new ObjectModuleItemEnableClause(ClauseContent, ClauseContent.Enabled)
                {
                    CommandSource = CommandSource
                };
                Undo = undo;
            }

            // toggle enable
            ClauseContent.Enabled = Enabled;

            // set changed flag for the object type
            int parentNameId = ClauseContent.Item.ObjectItem.Item.NameID;
            var objectDefinitionTypes = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(parentNameId);
            objectDefinitionTypes.Changed = true;

            Status = ActionCommandStatus.Success;
        }
    }

    public class ObjectModuleItemEnableClauses : ActionCommandContainer
    {
        public bool Enabled;
        public ObjectModuleItemContent ItemContent;

        public ObjectModuleItemEnableClauses(ObjectModuleItemContent itemContent, bool enabled) : base(ActionCommandType.ObjectModuleItemEnableClause)
        {
            ItemContent = itemContent;
            Enabled = enabled;
        }

        public override void Execute()
        {
            IsBuildChanged = true;

            // setup the Undo
            if (Undo == null)
            {
                // Captures ClausesEnabled before it is overwritten, for the same reason as the
                // single-clause command.
                IActionCommand undo = new ObjectModuleItemEnableClauses(ItemContent, ItemContent.ClausesEnabled)
                {
                    CommandSource = CommandSource
                };
                Undo = undo;
            }

            // enable/disable clauses
            ItemContent.ClausesEnabled = Enabled;

            // set changed flag for the object type
            int parentNameId = ItemContent.ObjectItem.Item.NameID;
            var objectDefinitionTypes = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(parentNameId);
            objectDefinitionTypes.Changed = true;

            Status = ActionCommandStatus.Success;
        }
    }
}
