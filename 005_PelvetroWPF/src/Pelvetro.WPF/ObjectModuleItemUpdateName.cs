/*
 * Renames an object definition after validating the new name. It takes the object out of the
 * index, renames the display content, adds the object back to the index under its container and
 * owner, and flags the object type as changed. The undo, returned to the caller, is the same
 * command with the old name.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class ObjectModuleItemUpdateName : ActionCommandRename
    {
        public ObjectModuleItemContent ItemContent;
        public int OriginalNameId { get; private set; }

        public ObjectModuleItemUpdateName(ObjectModuleItemContent itemContent, string newName) : base(ActionCommandType.ObjectModuleItemUpdateName, newName)
        {
            ItemContent = itemContent;
        }

        protected override IActionCommand ExecuteRename()
        {
            IsBuildChanged = true;

            ObjectModuleItem itemObj = ItemContent.ObjectItem;

            // setup the Undo
            var undoCmd = new ObjectModuleItemUpdateName(ItemContent, itemObj.Item.Name)
            {
                Container = Container,
                CommandSource = CommandSource
            };

            // Recorded before the object is taken out of the index and renamed, keeping the ID it
            // had under its old name.
            OriginalNameId = itemObj.Item.NameID;

            // remove the item from the indexer
            Controller.IndexManager.DeleteObjectFromIndexer(itemObj);

            // update name for everything else
            ItemContent.Rename(NewName);

            // add the item to the indexer
            Controller.IndexManager.AddObjectToIndexer(itemObj, Container, Owner);

            // set changed flag for the object type
            int parentNameId = ItemContent.ObjectItem.Item.NameID;
            var objectDefinitionTypes = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(parentNameId);
            objectDefinitionTypes.Changed = true;

            Status = ActionCommandStatus.Success;
            return undoCmd;
        }

        /// <summary>
        /// Adds at most one message, from NameManager's check of the new name as an object
        /// definition name.
        /// </summary>
        protected override ChangeValidInfo ValidRename()
        {
            ChangeValidInfo results = new ChangeValidInfo();

            IErrorMessage msg = NameManager.ValidName(NewName, MemberType.ObjectDefinition);
            if (msg != null) results.Add(msg);

            return results;
        }
    }
}
