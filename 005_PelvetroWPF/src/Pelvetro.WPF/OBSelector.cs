/*
 * Filters object definitions for the object browser and builds the tree of filter choices. Each
 * OBSelectorItem subclass tests one definition against one criterion: library, namespace, result
 * type, kind or name. OBSelector files items into groups by their OBSelectorType. A definition
 * passes when it matches the optional name filter and, in every group not marked all-selected,
 * matches at least one item: OR inside a group, AND across groups. ObjectBrowserTreeCommand builds
 * four group nodes whose leaves carry selector items, and ObjectBrowserQueryCommand runs a filled
 * OBSelector over the controller's object lists.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.WPF;

/// <summary>
/// WhichSelector picks the OBSelector group that Add files the item under, and Includes is the
/// per-definition test run for that group.
/// </summary>
public abstract class OBSelectorItem(OBSelectorType whichSelector)
{
    public OBSelectorType WhichSelector { get; private set; } = whichSelector;
    internal abstract bool Includes(IObjectDefinition objDef);
}

public class OBLibrarySelectorItem(Guid libraryId) : OBSelectorItem(OBSelectorType.Library)
{
    public Guid LibraryId = libraryId;

    /// <summary>
    /// Only PelvetroObjectDefinition instances can match; any other definition type returns false.
    /// The first module item container whose owner ID equals LibraryId ends the search.
    /// </summary>
    internal override bool Includes(IObjectDefinition nxtObjDef)
    {
        if (nxtObjDef is PelvetroObjectDefinition symObjDef)
        {
            foreach (ModuleItemContainer container in symObjDef.ModuleItems)
            {
                if (container.Owner.ID == LibraryId)
                {
                    return true;
                }
            }
        }
        return false;
    }
}

public class OBNamespaceSelectorItem(string namespaceName) : OBSelectorItem(OBSelectorType.Namespace)
{
    public string NamespaceName = namespaceName;
    internal override bool Includes(IObjectDefinition objDef)
    {
        // Compares only the namespace part of the definition's name, by exact string equality.
        return MathCommon.NameList.GetNamespaceName(objDef.NameID) == NamespaceName;
    }
}

public class OBTypeSelectorItem(string typeName) : OBSelectorItem(OBSelectorType.Type)
{
    public string TypeName = typeName;
    internal override bool Includes(IObjectDefinition objDef)
    {
        // Tests the name of the type definition's result type, not the object's own name.
        return MathCommon.NameList.GetName(objDef.TypeDefinition.ResultType.NameID) == TypeName;
    }
}

/// <summary>
/// Filed in the Type group beside the named type leaves, so checking it ORs in every definition
/// whose result type lives in the "Variables" namespace.
/// </summary>
public class OBTypeVariableSelectorItem() : OBSelectorItem(OBSelectorType.Type)
{
    internal override bool Includes(IObjectDefinition objDef)
    {
        return MathCommon.NameList.GetNamespaceName(objDef.TypeDefinition.ResultType.NameID) == "Variables";
    }
}

public class OBBuiltInFunctionSelector() : OBSelectorItem(OBSelectorType.Additional)
{
    /// <summary>
    /// Static so OBOtherObjectSelector can reuse the test; true when the built-in function lookup
    /// by name id finds an entry.
    /// </summary>
    public static bool IsIncluded(IObjectDefinition objDef)
    {
        return MathCommon.BuiltInFunctions.GetBuiltInFunction(objDef.NameID) != null;
    }

    internal override bool Includes(IObjectDefinition objDef)
    {
        return IsIncluded(objDef);
    }
}

public class OBSymFunctionSelector() : OBSelectorItem(OBSelectorType.Additional)
{
    /// <summary>
    /// Static so OBOtherObjectSelector can reuse it to exclude functions.
    /// </summary>
    public static bool IsIncluded(IObjectDefinition objDef)
    {
        return objDef.IsFunction;
    }

    internal override bool Includes(IObjectDefinition objDef)
    {
        return IsIncluded(objDef);
    }
}

public class OBIsTypeSelector() : OBSelectorItem(OBSelectorType.Additional)
{
    /// <summary>
    /// Static so OBOtherObjectSelector can reuse it to exclude types.
    /// </summary>
    public static bool IsIncluded(IObjectDefinition objDef)
    {
        return objDef.IsType;
    }

    internal override bool Includes(IObjectDefinition objDef)
    {
        return IsIncluded(objDef);
    }
}

public class OBEvaluatedObjectSelector() : OBSelectorItem(OBSelectorType.Additional)
{
    /// <summary>
    /// Static so OBBuiltInObjectSelector and OBOtherObjectSelector can reuse it.
    /// </summary>
    public static bool IsIncluded(IObjectDefinition objDef)
    {
        return MathCommon.IsEvaluatedObject(objDef.NameID);
    }

    internal override bool Includes(IObjectDefinition objDef)
    {
        return IsIncluded(objDef);
    }
}

public class OBBuiltInObjectSelector() : OBSelectorItem(OBSelectorType.Additional)
{
    public static bool IsIncluded(IObjectDefinition objDef)
    {
        // Name ids at or below LastBuiltInObjectID count as built in. Higher ids still count when
        // they are evaluated objects, so every evaluated object also appears under built-in
        // objects.
        if (objDef.NameID <= MathCommon.LastBuiltInObjectID)
        {
            return true;
        }
        return MathCommon.IsEvaluatedObject(objDef.NameID);
    }

    internal override bool Includes(IObjectDefinition objDef)
    {
        return IsIncluded(objDef);
    }
}

public class OBOtherObjectSelector() : OBSelectorItem(OBSelectorType.Additional)
{
    /// <summary>
    /// Matches the complement of the other five Additional tests: anything that is a built-in
    /// function, a function, an evaluated or built-in object, or a type is rejected. For example, a
    /// definition with IsType true returns false even if nothing else applies.
    /// </summary>
    internal override bool Includes(IObjectDefinition objDef)
    {
        if (OBBuiltInFunctionSelector.IsIncluded(objDef))
        {
            return false;
        }

        if (OBSymFunctionSelector.IsIncluded(objDef))
        {
            return false;
        }

        if (OBEvaluatedObjectSelector.IsIncluded(objDef))
        {
            return false;
        }

        if (OBBuiltInObjectSelector.IsIncluded(objDef))
        {
            return false;
        }

        if (OBIsTypeSelector.IsIncluded(objDef))
        {
            return false;
        }

        return true;
    }
}

/// <summary>
/// Uses the ObjectName type, which has no entry in selectorGroups. OBSelector therefore holds this
/// selector in its own field and applies it before the groups.
/// </summary>
public class OBObjectNameSelector : OBSelectorItem
{
    public string Name { get; private set; }

    public OBObjectNameSelector(string name) : base(OBSelectorType.ObjectName)
    {
        Name = name;
    }

    internal override bool Includes(IObjectDefinition objDef)
    {
        // The search text is passed first and the object's name second to
        // AutocompleteEntry.Matches.
        string objectName = MathCommon.NameList.GetName(objDef.NameID);
        return AutocompleteEntry.Matches(Name, objectName);
    }
}

public class OBSelector
{
    /// <summary>
    /// Null when the search text is empty, which disables name filtering.
    /// </summary>
    private readonly OBObjectNameSelector nameSelector;
    /// <summary>
    /// Groups listed here are skipped by both IsValid and Includes, so their item lists can stay
    /// empty and still let everything through.
    /// </summary>
    private readonly List<OBSelectorType> allSelected = [];
    /// <summary>
    /// One list per group, created in the constructor; the Add method fills them.
    /// </summary>
    private readonly Dictionary<OBSelectorType, List<OBSelectorItem>> selectorGroups = [];
    /// <summary>
    /// Reset and, when a check fails, filled by each read of IsValid.
    /// </summary>
    public string ValidationErrorText = String.Empty;

    /// <summary>
    /// Labels the four group types for the tree command and the validation message; any other value
    /// throws NotImplementedException.
    /// </summary>
    public static string GroupName(OBSelectorType groupType)
    {
        switch (groupType)
        {
            case OBSelectorType.Additional:
                return "Additional selections";
            case OBSelectorType.Library:
                return "Document and libraries";
            case OBSelectorType.Namespace:
                return "Namespaces";
            case OBSelectorType.Type:
                return "Types";
        }

        throw new NotImplementedException();
    }

    /// <summary>
    /// Reading this has a side effect on ValidationErrorText. A group fails when it is neither
    /// all-selected nor holds an item. For example, with Library all-selected, one Type item and an
    /// empty Namespace list, the result is false and the message names "Namespaces".
    /// </summary>
    public bool IsValid
    {
        get
        {
            ValidationErrorText = String.Empty;

            foreach (var kvp in selectorGroups)
            {
                if (!allSelected.Contains(kvp.Key))
                {
                    if (kvp.Value.Count == 0)
                    {
                        ValidationErrorText = $"Each group in the tree must have at least one item selected.  The \"{GroupName(kvp.Key)}\" group is empty.";
                        return false;
                    }
                }
            }

            return true;
        }
    }

    public OBSelector(string searchName)
    {
        // searchName must not be null because its Length is read; an empty string means no name
        // filter.
        nameSelector = searchName.Length > 0 ? new(searchName) : null;
        selectorGroups.Add(OBSelectorType.Library, []);
        selectorGroups.Add(OBSelectorType.Type, []);
        selectorGroups.Add(OBSelectorType.Namespace, []);
        selectorGroups.Add(OBSelectorType.Additional, []);
    }

    /// <summary>
    /// Worked case: the name filter passes, Library is all-selected, and Type holds one type item
    /// plus the variable-type item. A definition matching only the variable-type item passes Type,
    /// then must still match some Namespace item and some Additional item.
    /// </summary>
    internal bool Includes(IObjectDefinition objDef)
    {
        bool includesObject = true;

        // The name filter runs first, and a miss skips every group test.
        if (nameSelector != null && !nameSelector.Includes(objDef))
        {
            includesObject = false;
        }

        if (includesObject)
        {
            foreach (OBSelectorType whichType in selectorGroups.Keys)
            {
                if (!allSelected.Contains(whichType))
                {
                    bool selected = false;
                    List<OBSelectorItem> groupItemList = selectorGroups[whichType];
                    foreach (OBSelectorItem selectorItem in groupItemList)
                    {
                        if (selectorItem.Includes(objDef))
                        {
                            selected = true;
                            break;
                        }
                    }
                    // A group that is not all-selected and has no items matches nothing, so every
                    // definition is rejected; IsValid guards against that.
                    if (!selected)
                    {
                        includesObject = false;
                        break;
                    }
                }
            }
        }

        return includesObject;
    }

    /// <summary>
    /// Adding the same type twice has no extra effect because both checks use Contains.
    /// </summary>
    internal void AllSelected(OBSelectorType whichType)
    {
        allSelected.Add(whichType);
    }

    internal void Add(OBSelectorItem selectorItem)
    {
        // The item's WhichSelector chooses the list, so a library item can only end up in the
        // Library group.
        selectorGroups[selectorItem.WhichSelector].Add(selectorItem);
    }
}

/// <summary>
/// Name, Namespace and TypeDefinition are looked up again on each read, from the wrapped
/// definition's name id.
/// </summary>
public class OBResultItem(IObjectDefinition objDef)
{
    public int NameID => ObjectDefinition.NameID;
    public string Name => MathCommon.NameList.GetName(NameID);
    public string Namespace => MathCommon.NameList.GetNamespaceName(NameID);
    public MathOnlyObj TypeDefinition => ObjectDefinition.TypeDefinition.TypeDefinition;
    public IObjectDefinition ObjectDefinition { get; } = objDef;

    public override string ToString()
    {
        return $"OBResultItem - {Name}";
    }
}

/// <summary>
/// Controller must be assigned before Execute, since Execute reads its object lists.
/// </summary>
public class ObjectBrowserQueryCommand : ActionCommandBase, IActionCommandController
{
    private readonly OBSelector selector;
    public List<OBResultItem> Results;

    public IContentEditor Controller { get; set; }

    public ObjectBrowserQueryCommand(OBSelector selector) : base(ActionCommandType.ObjectBrowserQuery)
    {
        this.selector = selector;
    }

    public override void Execute()
    {
        // A fresh list on each run, so results from an earlier Execute are dropped.
        Results = [];

        // Results keep the order of the object lists and of the items within each list.
        foreach (IObjectTypeList list in Controller.ObjectList)
        {
            foreach (IObjectDefinition objDef in list.Items)
            {
                if (selector.Includes(objDef))
                {
                    OBResultItem result = new (objDef);
                    Results.Add(result);
                }
            }
        }

        Status = ActionCommandStatus.Success;
    }

}

/// <summary>
/// Group nodes get a null selector item; only leaves carry the selector items that the query
/// filters with.
/// </summary>
public class ObjectBrowserTreeCommand(ObjectBrowserTreeContent treeContent) : ActionCommandBase(ActionCommandType.ObjectBrowserGetTree), IActionCommandController
{
    private readonly ObjectBrowserTreeContent treeContent = treeContent;
    public IContentEditor Controller { get; set; }
    public List<ObjectBrowserTreeItemContent> TreeNodes = [];

    public override void Execute()
    {
        ObjectBrowserTreeItemContent library = new(treeContent, OBSelector.GroupName(OBSelectorType.Library), ImageType.LibraryRoot, null);
        ObjectBrowserTreeItemContent type = new(treeContent, OBSelector.GroupName(OBSelectorType.Type), ImageType.Folder, null);
        ObjectBrowserTreeItemContent ns = new(treeContent, OBSelector.GroupName(OBSelectorType.Namespace), ImageType.Folder, null);
        ObjectBrowserTreeItemContent additional = new(treeContent, OBSelector.GroupName(OBSelectorType.Additional), ImageType.Folder, null);

        TreeNodes.Add(library);
        TreeNodes.Add(type);
        TreeNodes.Add(ns);
        TreeNodes.Add(additional);

        // Library containers are listed in reverse of the order GetLibraryContainers(-1) returns,
        // and each leaf filters by that container's ID.
        foreach (MemberContainer container in Controller.GetLibraryContainers(-1).AsEnumerable().Reverse().ToList())
        {
            OBSelectorItem selectorItem = new OBLibrarySelectorItem(container.ID);
            ObjectBrowserTreeItemContent includes = new(library, container.Member.Name, ImageType.Library, selectorItem);
            library.Add(includes);
        }

        // The variable-type leaf is added first so it stays above the alphabetically sorted type
        // names.
        ObjectBrowserTreeItemContent atype = new(type, "Variable type", ImageType.ObjectDefinition, new OBTypeVariableSelectorItem());
        type.Add(atype);

        foreach (string name in Controller.GetTypeList().Select(t => MathCommon.NameList.GetName(t.NameID)).OrderBy(name => name))
        {
            OBSelectorItem selectorItem = new OBTypeSelectorItem(name);
            ObjectBrowserTreeItemContent otype = new(type, name, ImageType.ObjectDefinition, selectorItem);
            type.Add(otype);
        }

        // Namespaces are gathered from the child of the document's single Root link and kept in
        // the order returned.
        MemberLink rootNodeContainerLink = Controller.Doc.ActiveLinkList.GetSingleNode(MemberType.Root);
        List<string> namespaceList = Controller.GetNamespaceList(rootNodeContainerLink.Child).ToList();
        foreach (string namespaceName in namespaceList)
        {
            OBSelectorItem selectorItem = new OBNamespaceSelectorItem(namespaceName);
            ObjectBrowserTreeItemContent anamespace = new(ns, namespaceName, ImageType.ObjectDefinition, selectorItem);
            ns.Add(anamespace);
        }

        // Six Additional leaves follow. The last, "Other objects", selects whatever the first five
        // do not.
        OBSelectorItem childSelector = new OBBuiltInObjectSelector();
        ObjectBrowserTreeItemContent builtInObject = new(additional, "Built in objects", ImageType.Folder, childSelector);
        additional.Add(builtInObject);

        childSelector = new OBBuiltInFunctionSelector();
        ObjectBrowserTreeItemContent builtInFunction = new(additional, "Built in functions", ImageType.Folder, childSelector);
        additional.Add(builtInFunction);

        childSelector = new OBSymFunctionSelector();
        ObjectBrowserTreeItemContent symFunction = new(additional, "Sym functions", ImageType.Folder, childSelector);
        additional.Add(symFunction);

        childSelector = new OBEvaluatedObjectSelector();
        ObjectBrowserTreeItemContent eObject = new(additional, "Evaluated objects", ImageType.Folder, childSelector);
        additional.Add(eObject);

        childSelector = new OBIsTypeSelector();
        ObjectBrowserTreeItemContent isType = new(additional, "Is type", ImageType.Folder, childSelector);
        additional.Add(isType);

        childSelector = new OBOtherObjectSelector();
        ObjectBrowserTreeItemContent other = new(additional, "Other objects", ImageType.Folder, childSelector);
        additional.Add(other);

        Status = ActionCommandStatus.Success;
    }
}
