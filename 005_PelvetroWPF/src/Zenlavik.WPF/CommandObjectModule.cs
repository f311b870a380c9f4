/*
 * Undoable editing commands for object modules: adding a module, inserting and deleting
 * namespaces, objects, properties and clauses, and opening the object browser. Each Execute
 * changes the model first (the module, namespace, item or function), then the matching display
 * content, and then adds or drops the affected objects and expressions in Controller.IndexManager;
 * object edits also flag the object's definition list as Changed. Each command builds its inverse
 * only on its first run. The insert and delete pairs hand each other the same content and the
 * index recorded at removal, so undoing a delete puts the element back where it was.
 */
using System.Collections.Generic;
using Zenlavik.Core;
using Zenlavik.Engine;
using Zenlavik.DataController;
using Zenlavik.VisualDisplay;
using System.Windows;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Adds a new object module named ModuleName under the parent container; its undo deletes the
    /// link that was created.
    /// </summary>
    public class AddNewObjectModule : ActionCommandAddContainer
    {
        public string ModuleName;
        public AddNewObjectModule (MemberContainer parent, string moduleName) : base(ActionCommandType.AddNewObjectModule, parent)
        {
            ModuleName = moduleName;
        }
        public override void Execute()
        {  
            // The module takes the namespace the parent member gives its children, and the link
            // returned by AddContainer is kept so the new child can be indexed and the undo can
            // remove exactly that link.
            ObjectModule  newModule = new ObjectModule(ModuleName, Parent.Member.NamespaceForChildren);
            NewLink = Controller.AddContainer(Parent, newModule);
            Controller.IndexManager.AddToIndexer(NewLink.Child, Owner);
            Status = ActionCommandStatus.Executed;
            // The undo is built only on the first run, so a later re-execution reuses the existing
            // one; it is given this command's CommandSource.
            if (Undo == null)
            {
                Undo = new ActionCommandDeleteLink(NewLink) { CommandSource = CommandSource };
            }
        }
    }
    /// <summary>
    /// Opens the object browser for a module item; Execute only opens a view, so the constructor
    /// clears SetHasChanged and Execute creates no undo.
    /// </summary>
    public class ObjectModuleItemBrowseObject : ActionCommandContainer
    {
        public ObjectModuleItemBrowseObject(ObjectModuleItem item) : base(ActionCommandType.ObjectModuleItemBrowseObject)
        {
            SetHasChanged = false;
            ObjectItem = item;
        }

        /// <summary>
        /// Read through on each access, so a rename of the item is picked up when the browser is
        /// opened.
        /// </summary>
        public string Name {  get { return ObjectItem.Item.Name; } }
        public ObjectModuleItem ObjectItem;
        public override void Execute()
        {
            Controller.FormManager.ShowObjectBrowser(Name);
            Status = ActionCommandStatus.Executed;
        }
    }
    /// <summary>
    /// Inserts a namespace block into an object module at InsertIndex: either a new, empty one or
    /// existing content handed back by ObjectModuleDeleteNamespace as its undo.
    /// </summary>
    public class ObjectModuleInsertNamespace : ActionCommandContainer
    {
        /// <summary>
        /// True only when the constructor built the namespace itself; SetHighlight uses it to
        /// choose where the highlight goes.
        /// </summary>
        public readonly bool NewNamespace;
        public int InsertIndex;
        public ObjectModuleContent ParentContent;
        public ObjectModuleNamespaceContent NamespaceContent;
        public ObjectModuleInsertNamespace(ObjectModuleNamespaceContent namespaceContent, int index, ObjectModuleContent parentContent) : base(ActionCommandType.ObjectModuleInsertNamespace)
        {
            InsertIndex = index;
            ParentContent = parentContent;
            // Null content means a new namespace: its expression is an empty box whose first
            // parameter gets highlight property 1, so SetHighlight can later find that parameter
            // and select it.
            if (namespaceContent == null)
            {
                ObjectModuleNamespace moduleNamespace = new ObjectModuleNamespace(MathCommon.NewEmptyBox());
                NamespaceContent = new ObjectModuleNamespaceContent(moduleNamespace, ParentContent);
                NamespaceContent.NamespaceExpression.HighlightExpression.MathExpr.Parameter(1).SetHighlightProperty(1);
                NewNamespace = true;
            }
            else
            {
                NamespaceContent = namespaceContent;
            }
        }

        public override void Execute()
        {
            ParentContent.ClearHighlight(null);
            IsBuildChanged = true;
            // The module model and the display content receive the namespace at the same index,
            // which keeps both lists in step; for example, inserting at 1 into [A, B] gives [A,
            // new, B] in each.
            ParentContent.Module.Insert(InsertIndex, NamespaceContent.ModuleNamespace);
            ParentContent.Insert(InsertIndex, NamespaceContent);
            // Every object already in the namespace is indexed, which matters when this runs as
            // the undo of ObjectModuleDeleteNamespace, because that command dropped each of them
            // from the indexer.
            foreach (var item in NamespaceContent.ModuleNamespace)
            {
                Controller.IndexManager.AddObjectToIndexer(item, Container, Owner);
            }
            Controller.IndexManager.AddExprToIndexer(NamespaceContent.ModuleNamespace.NamespaceExpr, Container);
            NamespaceContent.NamespaceExpression.SetRenderingChanged(true);
            Status = ActionCommandStatus.Executed;

            if (Undo == null)
            {
                Undo = new ObjectModuleDeleteNamespace(NamespaceContent, ParentContent) { CommandSource = CommandSource };
            }
        }

        /// <summary>
        /// Places the editing highlight: for a new namespace it goes on the sub-expression for
        /// parameter 1, the name placeholder marked in the constructor; an existing namespace uses
        /// its own SetHighlight.
        /// </summary>
        public void SetHighlight()   
        {
            if (NewNamespace)
            {
                MathExpressionContent expression = NamespaceContent.NamespaceExpression;
                SymExpression se = expression.HighlightExpression.Find(expression.HighlightExpression.MathExpr.Parameter(1));
                expression.SetHighlightSubExpr(se);
            }
            else
                NamespaceContent.SetHighlight();
        }
    }
    /// <summary>
    /// Removes a namespace block and drops its objects and its namespace expression from the
    /// indexer; the recorded DeleteIndex lets the undo insert put the block back at the same
    /// position.
    /// </summary>
    public class ObjectModuleDeleteNamespace : ActionCommandContainer
    {
        public int DeleteIndex;
        public ObjectModuleContent ParentContent;
        public ObjectModuleNamespaceContent NamespaceContent;
        public ObjectModuleDeleteNamespace (ObjectModuleNamespaceContent namespaceContent, 
                                            ObjectModuleContent parentContent)
            : base(ActionCommandType.ObjectModuleDeleteNamespace)
        {
            ParentContent = parentContent;
            NamespaceContent = namespaceContent;
        }
        public override void Execute()
        {
            IsBuildChanged = true;
            // Remove reports the position the block held, for example 2 when the third namespace
            // is deleted, and that value becomes the undo's InsertIndex.
            DeleteIndex = ParentContent.Remove(NamespaceContent);
            foreach (var item in NamespaceContent.ModuleNamespace)
            {
               Controller.IndexManager.DeleteObjectFromIndexer(item);
            }
            Controller.IndexManager.DeleteExprFromIndexer(NamespaceContent.ModuleNamespace.NamespaceExpr);
            Status = ActionCommandStatus.Executed;

            if (Undo == null)
            {
                Undo = new ObjectModuleInsertNamespace(NamespaceContent, DeleteIndex, ParentContent) { CommandSource = CommandSource };
            }
        }
    }
    /// <summary>
    /// Inserts an object into a module namespace, either a new one named "NewObject" or content
    /// returned by a delete; an object from another namespace moves only after the user confirms.
    /// </summary>
    public class ObjectModuleInsertObject : ActionCommandContainer
    {
        public int InsertIndex;
        /// <summary>
        /// Set only for a newly created object, so that the inserted item opens in name-editing
        /// state; Item is likewise assigned only in that case.
        /// </summary>
        private readonly bool editName;
        public ObjectModuleItem Item;
        public ObjectModuleItemContent ItemContent;
        public ObjectModuleNamespaceContent ParentContent;
        public ObjectModuleInsertObject(ObjectModuleItemContent itemContent, int index, ObjectModuleNamespaceContent parentContent) : base(ActionCommandType.ObjectModuleInsertObject)
        {
            InsertIndex = index;
            ParentContent = parentContent;
            if (itemContent == null)
            {
                // The name is registered in the parent's namespace, and the new item is built from
                // the name ID that comes back.
                int newName = MathCommon.NameList.RegisterName("NewObject", ParentContent.ModuleNamespace.Namespace);
                Item = new ObjectModuleItem(newName, 0);
                ItemContent = new ObjectModuleItemContent(Item, ParentContent);
                editName = true;
            }
            else
                ItemContent = itemContent;
        }

        public override void Execute()
        {
            IsBuildChanged = true;
            // An object whose namespace differs from the target needs confirmation. Cancelling
            // sets NotExecuted and returns before the model, the display or the indexer changes.
            if (ParentContent.ModuleNamespace.Namespace != ItemContent.ObjectItem.Item.MemberNamespace)
            {
                if (MessageBox.Show(string.Format("The object \"{0}\" was in namespace \"{1}\" - the namespace will be changed to \"{2}\"",
                    ItemContent.ObjectItem.Item.Name,
                    ItemContent.ObjectItem.Item.MemberNamespace,
                    ParentContent.ModuleNamespace.Namespace),
                    "Change namespace", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    Status = ActionCommandStatus.NotExecuted;
                    return;
                }
                else
                {
                    // On OK the object keeps its plain name but is registered again under the
                    // target namespace, and the item is renamed to the new ID before it is
                    // indexed.
                    ItemContent.ObjectItem.Item.Rename(MathCommon.NameList.RegisterName(ItemContent.ObjectItem.Item.Name, ParentContent.ModuleNamespace.Namespace));
                }
            }
            Controller.IndexManager.AddObjectToIndexer(ItemContent.ObjectItem, Container, Owner);
            ParentContent.ClearHighlight(null);
            // The item goes into the namespace model and the display list at the same index,
            // before its display is generated and the highlight is set on it.
            ParentContent.ModuleNamespace.Insert(InsertIndex, ItemContent.ObjectItem);
            ParentContent.Insert(InsertIndex, ItemContent);
            ItemContent.GenerateDisplay();
            UICommon.WaitForDisplay();
            ItemContent.SetHighlight();
            if (editName)
            {
                ItemContent.Status = ObjectModuleItemStatus.EditingName;
            }
            Status = ActionCommandStatus.Executed;

            if (Undo == null)
            {
                Undo = new ObjectModuleDeleteObject(ItemContent, ParentContent) { CommandSource = CommandSource };
            }
        }
    }
    /// <summary>
    /// Removes an object from its namespace, flags its definition list as Changed and drops it from
    /// the indexer; the undo inserts the same content again at DeleteIndex.
    /// </summary>
    public class ObjectModuleDeleteObject : ActionCommandContainer
    {
        public int DeleteIndex;
        public ObjectModuleItemContent ItemContent;
        public ObjectModuleNamespaceContent ParentContent;
        public ObjectModuleDeleteObject(ObjectModuleItemContent item, ObjectModuleNamespaceContent parentContent) : base(ActionCommandType.ObjectModuleDeleteObject)
        {
            ItemContent = item;
            ParentContent = parentContent;
        }

        public override void Execute()
        {
            IsBuildChanged = true;
            // RemoveItem returns the former position, for example 0 for the first object, and the
            // undo insert uses that index.
            DeleteIndex = ParentContent.RemoveItem(ItemContent);
            // The definition list is looked up by name ID and flagged before
            // DeleteObjectFromIndexer runs. If the list is of another type than
            // ObjectDefinitionTypeList, the cast throws InvalidCastException.
            int nameID = ItemContent.ObjectItem.Item.NameID;
            ((ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID)).Changed = true;
            Controller.IndexManager.DeleteObjectFromIndexer(ItemContent.ObjectItem);
            Status = ActionCommandStatus.Executed;

            if (Undo == null)
            {
                Undo = new ObjectModuleInsertObject(ItemContent, DeleteIndex, ParentContent) { CommandSource = CommandSource };
            }
        }
    }
    /// <summary>
    /// Adds a property to an object item: either an empty one at the top (single-argument
    /// constructor), or given or new content at a chosen index.
    /// </summary>
    public class ObjectModuleItemInsertProperty : ActionCommandContainer
    {
        public int InsertIndex;
        public MathPropertyContent PropertyContent;
        public ObjectModuleItemContent ParentContent;
        /// <summary>
        /// Builds an empty-box property for position 0 and asks for it to be brought into view;
        /// this form sets no highlight property on the expression.
        /// </summary>
        public ObjectModuleItemInsertProperty(ObjectModuleItemContent parentContent) : base(ActionCommandType.ObjectModuleItemInsertProperty)
        {
            InsertIndex = 0;
            ParentContent = parentContent;
            ObjectProperty prop = new ObjectProperty(MathCommon.NewEmptyBox());
            PropertyContent = new MathPropertyContent(prop, ParentContent);
            PropertyContent.BringIntoViewFlag = true;
        }
        public ObjectModuleItemInsertProperty(MathPropertyContent propertyContent, int index, ObjectModuleItemContent parentContent) : base(ActionCommandType.ObjectModuleItemInsertProperty)
        {
            IsBuildChanged = true;
            InsertIndex = index;
            ParentContent = parentContent;
            // Null content gets a new empty property whose expression has highlight property 1, in
            // the same way as new namespaces and clauses.
            if (propertyContent == null)
            {
                ObjectProperty prop = new ObjectProperty(MathCommon.NewEmptyBox());
                prop.Expression.SetHighlightProperty(1);
                PropertyContent = new MathPropertyContent(prop, ParentContent);
            }
            else
            {
                PropertyContent = propertyContent;
            }
            PropertyContent.BringIntoViewFlag = true;
        }

        public override void Execute()
        {
            // The item's property list, the indexer and the display list are all updated at
            // InsertIndex, so the model and display positions match.
            ParentContent.ObjectItem.Item.InsertProperty(InsertIndex, PropertyContent.Property);
            Controller.IndexManager.AddExprToIndexer(PropertyContent.Property.Expression, Container);
            Controller.IndexManager.AddModuleItemProperty(PropertyContent.Property, ParentContent.ObjectItem.Item, Owner);
            ParentContent.InsertProperty(InsertIndex, PropertyContent);
            int nameID = ParentContent.ObjectItem.Item.NameID;
            ((ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID)).Changed = true;


            // Notifies the view model's PropertiesVisibility binding, because the item's property
            // list has just changed.
            ParentContent.ViewModel.OnPropertyChanged("PropertiesVisibility");
            if (Undo == null)
            {
                Undo = new ObjectModuleItemRemoveProperty(PropertyContent, ParentContent) { CommandSource = CommandSource };
            }
            Status = ActionCommandStatus.Executed;
        }
    }
    /// <summary>
    /// Removes a property from the item and the display, takes it out of the indexer and flags the
    /// object's definitions as Changed; the DeleteIndex returned by DeleteProperty feeds the undo
    /// insert.
    /// </summary>
    public class ObjectModuleItemRemoveProperty : ActionCommandContainer
    {
        public MathPropertyContent PropertyContent;
        public int DeleteIndex;
        public ObjectModuleItemContent ParentContent;

        public ObjectModuleItemRemoveProperty(MathPropertyContent propertyContent, ObjectModuleItemContent parentContent) 
            : base(ActionCommandType.ObjectModuleItemRemoveProperty)
        {
            PropertyContent = propertyContent;
            ParentContent = parentContent;
        }

        public override void Execute()
        {
            IsBuildChanged = true;
            ParentContent.ObjectItem.Item.RemoveProperty(PropertyContent.Property);
            // DeleteProperty returns the display position, for example 1 for the second property,
            // and the undo re-inserts into the model and the display at that same index.
            DeleteIndex = ParentContent.DeleteProperty(PropertyContent);
            Controller.IndexManager.DeleteExprFromIndexer(PropertyContent.Property.Expression);
            Controller.IndexManager.DeleteModuleItemProperty(PropertyContent.Property, ParentContent.ObjectItem.Item, Owner);
            int nameID = ParentContent.ObjectItem.Item.NameID;
            ((ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID)).Changed = true;
            if (Undo == null)
            {
                Undo = new ObjectModuleItemInsertProperty(PropertyContent, DeleteIndex, ParentContent) { CommandSource = CommandSource };
            }
            Status = ActionCommandStatus.Executed;
        }
    }
    /// <summary>
    /// Inserts a clause into the item's function. It builds a template clause when no content is
    /// given, and creates the function itself when the item has none.
    /// </summary>
    public class ObjectModuleItemInsertClause : ActionCommandContainer
    {
        public int InsertIndex;
        public ObjectModuleItemContent ParentContent;
        public ObjectClauseContent ClauseContent;
        /// <summary>
        /// The single-argument form leaves ClauseContent null, so Execute builds a template clause
        /// at position 0.
        /// </summary>
        public ObjectModuleItemInsertClause(ObjectModuleItemContent parentContent) : base(ActionCommandType.ObjectModuleItemInsertClause)
        {
            ClauseContent = null;
            InsertIndex = 0;
            ParentContent = parentContent;
        }
        public ObjectModuleItemInsertClause(ObjectClauseContent clauseContent, int index, ObjectModuleItemContent parentContent)
            : base(ActionCommandType.ObjectModuleItemInsertClause)
        {
            ClauseContent = clauseContent;
            InsertIndex = index;
            ParentContent = parentContent;
        }

        public override void Execute()
        {
            IsBuildChanged = true;
            ObjectClause clause;
            // The template comes from ObjectFunction.GenerateTemplate for this item, with
            // highlight property 1 set. Storing it in ClauseContent means that a re-run and the
            // undo both refer to this same clause.
            if (ClauseContent == null)
            {
                ParentContent.ClearHighlight(null);
                MathOnlyObj clauseExpr = ObjectFunction.GenerateTemplate(ParentContent.ObjectItem.Item);
                clauseExpr.SetHighlightProperty(1);
                clause = new ObjectClause(clauseExpr);
                ClauseContent = new ObjectClauseContent(clause, ParentContent);
            }
            else
            {
                clause = ClauseContent.Clause;
            }
            // Function is null for an item with no clauses, including after
            // ObjectModuleItemRemoveClause removes the last one, so it is recreated here from the
            // item's name ID.
            if (ParentContent.ObjectItem.Item.Function == null)
            {
                ParentContent.ObjectItem.Item.Function = new ObjectFunction(ParentContent.ObjectItem.Item.NameID);
            }
            ParentContent.ObjectItem.Item.Function.Insert(InsertIndex, clause);
            ParentContent.InsertClause(ClauseContent, InsertIndex);
            Controller.IndexManager.AddExprToIndexer(ClauseContent.Clause.Clause, Container);
            int nameID = ParentContent.ObjectItem.Item.NameID;
            ((ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID)).Changed = true;
            if (Undo == null)
            {
                Undo = new ObjectModuleItemRemoveClause(ClauseContent, ParentContent) { CommandSource = CommandSource };
            }
            Status = ActionCommandStatus.Executed;
        }
    }

    /// <summary>
    /// Removes a clause from the item's function and from the display and drops its expression from
    /// the indexer; when the function becomes empty, the function itself is dropped.
    /// </summary>
    public class ObjectModuleItemRemoveClause : ActionCommandContainer
    {
        public ObjectModuleItemContent ParentContent;
        public ObjectClauseContent ClauseContent;
        public int DeleteIndex;
        public ObjectModuleItemRemoveClause(ObjectClauseContent clauseContent, ObjectModuleItemContent parentContent) 
            : base(ActionCommandType.ObjectModuleItemRemoveClause)
        {
            ClauseContent = clauseContent;
            ParentContent = parentContent;
        }
        public override void Execute()
        {
            // Only an enabled clause marks the build as changed; removing a disabled clause leaves
            // IsBuildChanged as it was.
            if (ClauseContent.Enabled)
            {
                IsBuildChanged = true;
            }
            // Remove gives the clause's index in the function, and that index also deletes the
            // display entry and later re-inserts it; for example, removing the only clause returns
            // 0 and leaves Count at 0.
            DeleteIndex = ParentContent.ObjectItem.Item.Function.Remove(ClauseContent.Clause);
            if (ParentContent.ObjectItem.Item.Function.Count == 0)
            {
                // An empty function is replaced by null, which is the case the insert command
                // checks before it creates a new function; the item's highlight is then set again.
                ParentContent.ObjectItem.Item.Function = null;
                ParentContent.SetHighlight();
            }
            ParentContent.DeleteClause(DeleteIndex);
            Controller.IndexManager.DeleteExprFromIndexer(ClauseContent.Clause.Clause);
            int nameID = ParentContent.ObjectItem.Item.NameID;
            ((ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID)).Changed = true;
            if (Undo == null)
            {
                Undo = new ObjectModuleItemInsertClause(ClauseContent, DeleteIndex, ParentContent) { CommandSource = CommandSource };
            }
            Status = ActionCommandStatus.Executed;
        }
    }
}
