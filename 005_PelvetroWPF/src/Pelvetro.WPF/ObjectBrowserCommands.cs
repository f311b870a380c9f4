/*
 * Action commands for object modules: opening a module, adding one, searching the object browser
 * for an item, and inserting or deleting namespaces, objects and properties. Inserts and deletes
 * come in pairs. On its first Execute each one builds the opposite command as its Undo, from the
 * same content objects and from the index it just used. Each edit keeps three things in step: the
 * module model, the content tree shown on screen, and the IndexManager indexes. Each edit also
 * sets IsBuildChanged.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Windows;

namespace Pelvetro.WPF;

public class GoToObject : ActionCommandBase, IActionCommandController
{
    public ModuleItem Item;
    public MemberContainer Container;

    public IContentEditor Controller { get; set; }

    /// <summary>
    /// The container and item are copied out of the module item when the command is built; Execute
    /// uses only the container.
    /// </summary>
    public GoToObject(ModuleItemContainer moduleItem) : base(ActionCommandType.GoToObject)
    {
        Container = moduleItem.Container;
        Item = moduleItem.Item;
    }

    public override void Execute()
    {
        // A null lookup means the container is no longer linked in the active document, so a
        // message is shown and the status is Error.
        if (Controller.Doc.ActiveLinkList.Get(Container.ID) != null)
        {
            Controller.FormManager.ViewContainer(Container, true);
            Status = ActionCommandStatus.Success;
        }
        else
        {
            MessageBox.Show($"The module \"{Container.Member.Name}\" was not found.  It may have been deleted since the last build.", "Go to error", MessageBoxButton.OK);
            Status = ActionCommandStatus.Error;
        }
    }
}

public class AddNewObjectModule : ActionCommandAddContainer
{
    public string ModuleName;

    public AddNewObjectModule(MemberContainer parent, string moduleName) : base(ActionCommandType.ObjectModuleAdd, parent)
    {
        ModuleName = moduleName;
    }

    public override void Execute()
    {
        // The new module takes the parent member's NamespaceForChildren and is indexed under its
        // new link's child.
        ObjectModule newModule = new(ModuleName, Parent.Member.NamespaceForChildren);
        NewLink = Controller.AddContainer(Parent, newModule);
        Controller.IndexManager.AddToIndexer(NewLink.Child, Owner);
        Status = ActionCommandStatus.Success;

        // Undo is created only on the first run; a later Execute keeps the original delete-link
        // command.
        if (Undo == null)
        {
            Undo = new ActionCommandDeleteLink(NewLink) { CommandSource = CommandSource };
        }
    }
}

public class ObjectModuleItemBrowseObject : ActionCommandContainer
{
    public ObjectModuleItem ObjectItem;
    public string Name { get => ObjectItem.Item.Name; }

    public ObjectModuleItemBrowseObject(ObjectModuleItem item) : base(ActionCommandType.BrowseObject)
    {
        // Searching changes nothing in the document, so the command does not mark it as changed.
        SetHasChanged = false;
        ObjectItem = item;
    }

    public override void Execute()
    {
        // The browser search uses the item's name as the search text.
        Controller.FormManager.ObjectBrowserSearch(Name);
        Status = ActionCommandStatus.Success;
    }
}

public class ObjectModuleInsertNamespace : ActionCommandContainer
{
    public readonly bool NewNamespace = false;
    public int InsertIndex;
    public ObjectModuleContent ParentContent;
    public ObjectModuleNamespaceContent NamespaceContent;

    public ObjectModuleInsertNamespace(ObjectModuleNamespaceContent namespaceContent, int index, ObjectModuleContent parentContent) : base(ActionCommandType.ObjectModuleNamespaceInsert)
    {
        InsertIndex = index;
        ParentContent = parentContent;

        // With no content given, a fresh namespace holding an empty box is made. A highlight
        // property is set on its first parameter, and NewNamespace makes SetHighlight focus that
        // box.
        if (namespaceContent == null)
        {
            MathOnlyObj emptyBox = MathCommon.NewEmptyBox();
            ObjectModuleNamespace moduleNamespace = new(emptyBox);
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
        // Existing highlight is cleared before the namespace is placed.
        ParentContent.ClearHighlight(null);
        IsBuildChanged = true;

        // Model and content are inserted at the same index so the two lists stay aligned.
        ParentContent.Module.Insert(InsertIndex, NamespaceContent.ModuleNamespace);
        ParentContent.Insert(InsertIndex, NamespaceContent);

        // Each object in the namespace is indexed, then the namespace expression itself.
        foreach (ObjectModuleItem item in NamespaceContent.ModuleNamespace)
        {
            Controller.IndexManager.AddObjectToIndexer(item, Container, Owner);
        }

        Controller.IndexManager.AddExprToIndexer(NamespaceContent.ModuleNamespace.NamespaceExpr, Container);
        NamespaceContent.NamespaceExpression.SetRenderingChanged(true);

        Status = ActionCommandStatus.Success;

        if (Undo == null)
        {
            Undo = new ObjectModuleDeleteNamespace(NamespaceContent, ParentContent) { CommandSource = CommandSource };
        }
    }

    /// <summary>
    /// A new namespace highlights the empty-box parameter so a name can be typed there; an existing
    /// one restores its own highlight.
    /// </summary>
    public void SetHighlight()
    {
        if (NewNamespace)
        {
            MathExpressionContent content = NamespaceContent.NamespaceExpression;
            SymExpression el = content.HighlightExpression.Find(content.HighlightExpression.MathExpr.Parameter(1));
            content.SetHighlightSubExpr(el);
        }
        else
        {
            NamespaceContent.SetHighlight();
        }
    }
}

public class ObjectModuleDeleteNamespace : ActionCommandContainer
{
    public int DeleteIndex;
    public ObjectModuleContent ParentContent;
    public ObjectModuleNamespaceContent NamespaceContent;

    public ObjectModuleDeleteNamespace(ObjectModuleNamespaceContent namespaceContent, ObjectModuleContent parentContent) : base(ActionCommandType.ObjectModuleNamespaceDelete)
    {
        ParentContent = parentContent;
        NamespaceContent = namespaceContent;
    }

    public override void Execute()
    {
        IsBuildChanged = true;

        // Remove returns the position the content held, kept in DeleteIndex so Undo reinserts it
        // at the same place.
        DeleteIndex = ParentContent.Remove(NamespaceContent);

        // Each object is taken out of the index, then the namespace expression.
        foreach (ObjectModuleItem item in NamespaceContent.ModuleNamespace)
        {
            Controller.IndexManager.DeleteObjectFromIndexer(item);
        }

        Controller.IndexManager.DeleteExprFromIndexer(NamespaceContent.ModuleNamespace.NamespaceExpr, Container);

        Status = ActionCommandStatus.Success;

        if (Undo == null)
        {
            Undo = new ObjectModuleInsertNamespace(NamespaceContent, DeleteIndex, ParentContent) { CommandSource = CommandSource };
        }
    }
}

public class ObjectModuleInsertObject : ActionCommandContainer
{
    private readonly bool editName = false;
    public int InsertIndex;
    public ObjectModuleItem Item;
    public ObjectModuleItemContent ItemContent;
    public ObjectModuleNamespaceContent ParentContent;

    public ObjectModuleInsertObject(ObjectModuleItemContent itemContent, int index, ObjectModuleNamespaceContent parentContent) : base(ActionCommandType.ObjectModuleItemInsert)
    {
        InsertIndex = index;
        ParentContent = parentContent;

        // With no content given, an item named "NewObject" is registered in the parent namespace.
        // editName then puts that item into name editing once it is inserted.
        if (itemContent == null)
        {
            int nameId = MathCommon.NameList.RegisterName("NewObject", ParentContent.ModuleNamespace.Namespace);
            Item = new ObjectModuleItem(nameId, 0);
            ItemContent = new ObjectModuleItemContent(Item, ParentContent);
            editName = true;
        }
        else
        {
            ItemContent = itemContent;
        }
    }

    public override void Execute()
    {
        IsBuildChanged = true;
        // An item coming from another namespace, for example one restored by Undo into a different
        // parent, needs confirmation. Cancel ends the command before the index, model or content
        // are touched.
        if (ParentContent.ModuleNamespace.Namespace != ItemContent.ObjectItem.Item.MemberNamespace)
        {
            MessageBoxResult cancel = MessageBox.Show($"The object \"{ItemContent.ObjectItem.Item.Name}\" was in namespace \"{ItemContent.ObjectItem.Item.MemberNamespace}\" - the namespace will be changed to \"{ParentContent.ModuleNamespace.Namespace}\"", "Change namespace", MessageBoxButton.OKCancel);
            if (cancel != MessageBoxResult.OK)
            {
                Status = ActionCommandStatus.Cancelled;
                return;
            }
            // Re-registering the same name under the new namespace gives a new name id, which the
            // item is renamed to.
            ItemContent.ObjectItem.Item.Rename(MathCommon.NameList.RegisterName(ItemContent.ObjectItem.Item.Name, ParentContent.ModuleNamespace.Namespace));
        }

        Controller.IndexManager.AddObjectToIndexer(ItemContent.ObjectItem, Container, Owner);
        ParentContent.ClearHighlight(null);

        ParentContent.ModuleNamespace.Insert(InsertIndex, ItemContent.ObjectItem);
        ParentContent.Insert(InsertIndex, ItemContent);

        // The display is generated and awaited before SetHighlight so the highlight has rendered
        // elements to target.
        ItemContent.GenerateDisplay(true);
        UICommon.WaitForDisplay();

        ItemContent.SetHighlight();

        if (editName)
        {
            ItemContent.Status = ObjectModuleItemStatus.EditingName;
        }

        Status = ActionCommandStatus.Success;

        if (Undo == null)
        {
            Undo = new ObjectModuleDeleteObject(ItemContent, ParentContent) { CommandSource = CommandSource };
        }
    }
}

public class ObjectModuleDeleteObject : ActionCommandContainer
{
    public int DeleteIndex;
    public ObjectModuleItemContent ItemContent;
    public ObjectModuleNamespaceContent ParentContent;

    public ObjectModuleDeleteObject(ObjectModuleItemContent item, ObjectModuleNamespaceContent parentContent) : base(ActionCommandType.ObjectModuleItemDelete)
    {
        ItemContent = item;
        ParentContent = parentContent;
    }

    public override void Execute()
    {
        IsBuildChanged = true;
        // RemoveItem returns the former position, kept for the Undo insert.
        DeleteIndex = ParentContent.RemoveItem(ItemContent);
        int nameId = ItemContent.ObjectItem.Item.NameID;
        ((ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameId)).Changed = true;

        Controller.IndexManager.DeleteObjectFromIndexer(ItemContent.ObjectItem);
        Status = ActionCommandStatus.Success;

        if (Undo == null)
        {
            Undo = new ObjectModuleInsertObject(ItemContent, DeleteIndex, ParentContent) { CommandSource = CommandSource };
        }
    }
}

public class ObjectModuleItemInsertProperty : ActionCommandContainer
{
    public int InsertIndex;
    public MathPropertyContent PropertyContent;
    public ObjectModuleItemContent ParentContent;

    public ObjectModuleItemInsertProperty(ObjectModuleItemContent parentContent) : base(ActionCommandType.ObjectModuleItemInsertProperty)
    {
        // This form always inserts a new empty property at the top, without setting a highlight on
        // it.
        InsertIndex = 0;
        ParentContent = parentContent;

        MathOnlyObj emptyExpr = MathCommon.NewEmptyBox();
        ObjectProperty property = new(emptyExpr);
        PropertyContent = new MathPropertyContent(property, ParentContent) { BringIntoViewFlag = true };
    }

    public ObjectModuleItemInsertProperty(MathPropertyContent propertyContent, int index, ObjectModuleItemContent parentContent) : base(ActionCommandType.ObjectModuleItemInsertProperty)
    {
        IsBuildChanged = true;

        InsertIndex = index;
        ParentContent = parentContent;

        // With no content given, a new empty property is made with its expression highlighted; a
        // given property content, as from Undo, is reused.
        if (propertyContent == null)
        {
            MathOnlyObj emptyExpr = MathCommon.NewEmptyBox();
            ObjectProperty property = new(emptyExpr);
            property.Expression.SetHighlightProperty(1);
            PropertyContent = new MathPropertyContent(property, ParentContent);
        }
        else
        {
            PropertyContent = propertyContent;
        }

        PropertyContent.BringIntoViewFlag = true;
    }

    public override void Execute()
    {
        // The order is: model, then the expression index, then the module-item property index,
        // then the content list, then the Changed flag on the object's definition list.
        ParentContent.ObjectItem.Item.InsertProperty(InsertIndex, PropertyContent.Property);

        Controller.IndexManager.AddExprToIndexer(PropertyContent.Property.Expression, Container);
        Controller.IndexManager.AddModuleItemProperty(PropertyContent.Property, ParentContent.ObjectItem.Item, Owner);

        ParentContent.InsertProperty(InsertIndex, PropertyContent);

        int nameId = ParentContent.ObjectItem.Item.NameID;
        ((ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameId)).Changed = true;

        // Raised so the item's view re-evaluates whether its properties area should be visible
        // after the count changes.
        ParentContent.ViewModel.OnPropertyChanged("PropertiesVisibility");
        if (Undo == null)
        {
            Undo = new ObjectModuleItemRemoveProperty(PropertyContent, ParentContent) { CommandSource = CommandSource };
        }
        Status = ActionCommandStatus.Success;
    }
}

public class ObjectModuleItemRemoveProperty : ActionCommandContainer
{
    public MathPropertyContent PropertyContent;
    public int DeleteIndex;
    public ObjectModuleItemContent ParentContent;

    public ObjectModuleItemRemoveProperty(MathPropertyContent propertyContent, ObjectModuleItemContent parentContent) : base(ActionCommandType.ObjectModuleItemDeleteProperty)
    {
        PropertyContent = propertyContent;
        ParentContent = parentContent;
    }

    public override void Execute()
    {
        IsBuildChanged = true;
        ParentContent.ObjectItem.Item.RemoveProperty(PropertyContent.Property);
        // DeleteProperty returns the former position, which Undo reinserts at.
        DeleteIndex = ParentContent.DeleteProperty(PropertyContent);

        Controller.IndexManager.DeleteExprFromIndexer(PropertyContent.Property.Expression, Container);
        // Both the expression index and the module-item property index drop the property,
        // mirroring the two adds in the insert command.
        Controller.IndexManager.DeleteModuleItemProperty(PropertyContent.Property, ParentContent.ObjectItem.Item, Owner);
        int nameId = ParentContent.ObjectItem.Item.NameID;
        ((ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameId)).Changed = true;

        if (Undo == null)
        {
            Undo = new ObjectModuleItemInsertProperty(PropertyContent, DeleteIndex, ParentContent) { CommandSource = CommandSource };
        }
        Status = ActionCommandStatus.Success;
    }
}
