/*
 * Acts as the editor content for one object module: it keeps one namespace content per namespace
 * of the module and exposes them as an observable collection for the view to bind to. Most
 * queries, such as highlight, clipboard, key navigation, rendering tasks and expression lists, are
 * passed to the namespace contents in list order, and the first one that answers wins. Commands
 * raised here or elsewhere in the document are handled in CommandComplete and
 * ExternalCommandComplete. They refresh namespace extensions, move the highlight, rebuild the
 * list, or close the window when the module is gone. WPF command bindings turn toolbar and menu
 * actions into edit commands sent through ProcessCommand. Module, container and itemList are the
 * shared state, and the constructor fills itemList before it creates the view model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF;

public class ObjectModuleContent : ModuleContentBase
{
    /// <summary>
    /// The module being edited. It is set from the container's member in the constructor and is
    /// replaced when a document settings change resolves the container to a different object.
    /// </summary>
    public ObjectModule Module { get; private set; }

    /// <summary>
    /// Uses the module's own type comparer when it has one and refreshes it from the data provider
    /// before returning it if it is no longer valid. Otherwise it falls back to the data provider's
    /// comparer, so callers always get a comparer from one of the two sources.
    /// </summary>
    public override ITypeComparer TypeComparer
    {
        get
        {
            if ((Module != null) && (Module.TypeComparer != null))
            {
                if (!Module.TypeComparer.IsValid)
                    Module.UpdateTypeComparer(DataProvider);
                return Module.TypeComparer;
            }
            return DataProvider.TypeComparer;
        }
    }

    /// <summary>
    /// Pairs each namespace view model with its namespace content. Iterating it yields the
    /// contents, while Items gives the bound view models in the same order.
    /// </summary>
    private readonly ViewModelList<ObjectModuleNamespaceViewModel, ObjectModuleNamespaceContent> itemList;
    public ObservableCollection<ObjectModuleNamespaceViewModel> Items => itemList.Items;

    public ObjectModuleContent(MemberContainer container, IDataProvider dataProvider, bool updateRendering = false)
        : base(container, dataProvider, null)
    {
        // The cast throws if the container's member is not an ObjectModule, so this content can
        // only be built for object module containers.
        Module = (ObjectModule)container.Member;
        itemList = new ViewModelList<ObjectModuleNamespaceViewModel, ObjectModuleNamespaceContent>();

        // The namespace list is built before the view model is created from this content, so it is
        // already filled when the view model is constructed.
        BuildItemList();
        ViewModel = new ObjectModuleViewModel(this);

        if (updateRendering)
            UpdateRendering();
    }

    /// <summary>
    /// Clears any previous highlight, then stops at the first namespace that reports it found and
    /// highlighted the target, so at most one namespace is marked.
    /// </summary>
    private void HighlightGoToExpr(GoToExpression gotoExpr)
    {
        ClearHighlight();
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            if (nxt.HighlightGoToExpr(gotoExpr))
                break;
        }
        ProcessCommand(new NotifyHighlightChange(false));
    }

    /// <summary>
    /// Only another object module's deletion matters here; deleting this module itself is skipped.
    /// For every object item in each of the deleted module's namespaces, the namespaces of this
    /// module that match that item's name are refreshed.
    /// </summary>
    private void UpdateDeletedExtensions(MemberContainer deletedContainer)
    {
        if ((deletedContainer.Member.ExplorerNodeType == MemberType.ObjectModule) && (deletedContainer.Member != Module))
        {
            foreach (ObjectModuleNamespace nxt in ((ObjectModule)deletedContainer.Member).Items)
            {
                foreach (ObjectModuleItem nxtO in nxt.ItemList)
                {
                    UpdateExtensions(nxtO.Item.NameID);
                }
            }
        }
    }

    /// <summary>
    /// With the default of -1 every namespace is refreshed. With a real name id, only namespaces
    /// whose namespace string equals the name list's namespace name for that id are refreshed. For
    /// example, UpdateExtensions() touches all namespaces, while UpdateExtensions(id) touches just
    /// the matching ones.
    /// </summary>
    private void UpdateExtensions(int nameId = -1)
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            if ((nxt.ModuleNamespace.Namespace == MathCommon.NameList.GetNamespaceName(nameId)) ||
                (nameId == -1))
            {
                nxt.UpdateExtensions(nameId);
            }
        }
    }

    /// <summary>
    /// Switches the edit mode to expression editing before searching, so the highlighted clause is
    /// shown in expression mode.
    /// </summary>
    private void HighlightClause(GoToClause cmd)
    {
        ClearHighlight();
        UpdateEditMode(EditType.Expression, false, true);
        foreach (ObjectModuleNamespaceContent nxtNS in itemList)
        {
            // The break below leaves only this inner loop, so every namespace is still searched
            // and each namespace can highlight at most one clause.
            foreach (ObjectModuleItemContent nxtObj in nxtNS)
            {
                ObjectClauseContent? nxtClause = nxtObj.GetClause(cmd.ObjClause);
                if (nxtClause != null)
                {
                    nxtClause.SetHighlight();
                    // The clause is both flagged to scroll into view and marked for re-rendering
                    // so the highlight becomes visible.
                    nxtClause.BringIntoViewFlag = true;
                    nxtClause.SetRenderingChanged(true);
                    break;
                }
            }
        }
        ProcessCommand(new NotifyHighlightChange(false));
    }

    /// <summary>
    /// Stops at the first namespace whose Find returns content for the module item, then flags that
    /// item to scroll into view and highlights it.
    /// </summary>
    private void HighlightItem(ModuleItem item)
    {
        ClearHighlight();
        foreach (ObjectModuleNamespaceContent nxtNS in itemList)
        {
            ObjectModuleItemContent? moduleItem = nxtNS.Find(item);
            if (moduleItem != null)
            {
                moduleItem.BringIntoViewFlag = true;
                moduleItem.SetHighlight();
                break;
            }
        }
    }

    /// <summary>
    /// Only the display list changes here; the module's own namespace list is not touched by this
    /// method.
    /// </summary>
    public void Insert(int index, ObjectModuleNamespaceContent namespaceItem)
    {
        itemList.Insert(index, namespaceItem);
    }

    /// <summary>
    /// Removes the namespace from both the module and the display list and returns the position it
    /// had. The highlight then moves to the item that took its place, or to the new last item when
    /// the last one was removed. For example, removing index 2 of three leaves two items, so index
    /// drops to 1 and the new last item is highlighted. Removing index 0 of three highlights the
    /// former second item. When the list becomes empty, the highlight is cleared instead.
    /// </summary>
    public int Remove(ObjectModuleNamespaceContent namespaceItem)
    {
        Module.Remove(namespaceItem.ModuleNamespace);
        int resultIndex = itemList.IndexOf(namespaceItem);
        itemList.Remove(namespaceItem);

        int index = resultIndex;
        if (index >= itemList.Count)
            index--;

        if (itemList.Count > 0)
        {
            itemList[index].SetHighlight();
            return resultIndex;
        }
        ClearHighlight();
        return resultIndex;
    }

    /// <summary>
    /// Reads the namespaces from the container's current member and builds one content per
    /// namespace in module order. The list is cleared first, so calling this again replaces the
    /// items rather than appending to them.
    /// </summary>
    private void BuildItemList()
    {
        ObjectModule module = (ObjectModule)Container.Member;
        itemList.Clear();
        foreach (ObjectModuleNamespace nxt in module.Items)
        {
            ObjectModuleNamespaceContent item = new ObjectModuleNamespaceContent(nxt, this);
            itemList.Add(item);
        }
    }

    /// <summary>
    /// Resolves the object item being edited. This is the active content itself, or its direct
    /// parent when something inside an item, such as a property, is active. The result is null when
    /// neither is an object item or when there is no active content.
    /// </summary>
    private ObjectModuleItemContent? GetItemContent()
    {
        ObjectModuleItemContent? moduleItemContent = (ActiveContent as ObjectModuleItemContent);
        if ((moduleItemContent == null) && (ActiveContent != null))
            moduleItemContent = ActiveContent.ParentContent as ObjectModuleItemContent;
        return moduleItemContent;
    }

    /// <summary>
    /// Does nothing while no view is attached, because both calls use the null-conditional
    /// operator.
    /// </summary>
    public override void InvalidateMeasure()
    {
        View?.InvalidateMeasure();
        View?.InvalidateArrange();
    }

    /// <summary>
    /// Releases the namespace list, then detaches the data contexts of the view's scroll viewer,
    /// popup, toolbar and property grid so those controls no longer refer to the view models. The
    /// base shutdown runs last.
    /// </summary>
    public override void Shutdown()
    {
        itemList.Shutdown();
        if (View is ObjectModuleView resultView)
        {
            resultView.objectModuleScrollViewer.DataContext = null;
            resultView.autocompletePopup.DataContext = null;
            resultView.textToolbar.DataContext = null;
            resultView.propertiesGrid.DataContext = null;
        }
        base.Shutdown();
    }

    /// <summary>
    /// Runs lazily and concatenates each namespace's rendering tasks in list order.
    /// </summary>
    public override IEnumerable<GenerateRenderingTask> BuildRenderingTasks()
    {
        foreach (ObjectModuleNamespaceContent nxtNS in itemList)
        {
            foreach (GenerateRenderingTask nxtTask in nxtNS.BuildRenderingTasks())
            {
                yield return nxtTask;
            }
        }
        yield break;
    }

    /// <summary>
    /// The first highlighted namespace decides the active content. When nothing is highlighted,
    /// this module content is the active one.
    /// </summary>
    internal override ContentBase GetActiveContent()
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            if (nxt.HasHighlight())
                return nxt.GetActiveContent();
        }
        return this;
    }

    /// <summary>
    /// Returns true as soon as any namespace carries a pending bring-into-view flag.
    /// </summary>
    internal override bool HasBringIntoViewFlag()
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            if (nxt.HasBringIntoViewFlag())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Every namespace is asked, not just the first flagged one, so all pending flags are handled
    /// in one pass.
    /// </summary>
    internal override void BringIntoView()
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            nxt.BringIntoView();
        }
    }

    /// <summary>
    /// Lets each namespace push its edits into the model before the document is written.
    /// </summary>
    internal override void UpdateBeforeSave()
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            nxt.UpdateBeforeSave();
        }
    }

    /// <summary>
    /// The formats are yielded in this order: namespace, then object item, then expression.
    /// </summary>
    internal override IEnumerable<PelvetroClipboardFormat> SupportedClipboardFormats()
    {
        yield return PelvetroClipboardFormat.ObjectModuleNamespace;
        yield return PelvetroClipboardFormat.ObjectModuleItem;
        yield return PelvetroClipboardFormat.ObjectModuleItem;
        yield return PelvetroClipboardFormat.Expression;
        yield break;
    }

    /// <summary>
    /// Clipboard text comes from the first highlighted namespace only. The result is null when
    /// nothing is highlighted.
    /// </summary>
    internal override string? ClipboardData(PelvetroClipboardFormat format)
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            if (nxt.HasHighlight())
                return nxt.ClipboardData(format);
        }
        return null;
    }

    /// <summary>
    /// Delegates to the first highlighted namespace, and returns false when no namespace is
    /// highlighted.
    /// </summary>
    internal override bool DeleteNoneBefore()
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            if (nxt.HasHighlight())
                return nxt.DeleteNoneBefore();
        }
        return false;
    }

    /// <summary>
    /// Only namespace contents are removed here, through a delete-namespace command so the removal
    /// goes through command processing. Any other content returns false so the caller can handle
    /// it.
    /// </summary>
    internal override bool Remove(ContentBase content)
    {
        if (content is ObjectModuleNamespaceContent nsContent)
        {
            ObjectModuleDeleteNamespace cmd = new(nsContent, this);
            ProcessCommand(cmd);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Every namespace that holds the id is asked to remove it. The |= operator does not
    /// short-circuit, so all of them run, and the result is true if any removal succeeded.
    /// </summary>
    internal override bool RemovedById(int id, bool newUndoGroup)
    {
        bool result = false;
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            if (nxt.HasID(id))
                result |= nxt.RemovedById(id, newUndoGroup);
        }
        return result;
    }

    /// <summary>
    /// Rebuilds the namespace contents from the module, which discards their current state.
    /// </summary>
    protected override void RebuildDisplay()
    {
        itemList.Clear();
        BuildItemList();
    }

    /// <summary>
    /// Always reports position 0 whatever content is passed.
    /// </summary>
    internal override int GetItemIndex(ContentBase nxtExpr)
    {
        return 0;
    }

    /// <summary>
    /// Only the selected find results that belong to this container are applied, and each one is
    /// passed to every namespace. The highlight is then notified once, after all replacements.
    /// </summary>
    protected override void ExternalCmdCompleteFindReplace(MakeReplacementCommmand findReplaceCmd)
    {
        foreach (FindItem item in findReplaceCmd.Selected.Where(nxt => nxt.ContainerID == container.ID))
        {
            foreach (ObjectModuleNamespaceContent nxtItem in itemList)
            {
                nxtItem.UpdateAfterFindReplace(item);
            }
        }
        highlight.CommandComplete(new NotifyHighlightChange(false));
    }

    /// <summary>
    /// itemList is assigned in the constructor only after the base constructor has run, so a call
    /// that arrives earlier sees null and yields nothing.
    /// </summary>
    internal override IEnumerable<MathExpressionContent> GetExpressionList()
    {
        if (itemList != null)
        {
            foreach (ObjectModuleNamespaceContent nxt in itemList)
            {
                foreach (MathExpressionContent next in nxt.GetExpressionList())
                {
                    yield return next;
                }
            }
            yield break;
        }
        yield break;
    }

    /// <summary>
    /// Flattens every namespace's content list lazily, in namespace order. The null guard covers
    /// calls made before the constructor has assigned itemList.
    /// </summary>
    internal override IEnumerable<ContentBase> GetContentList()
    {
        if (itemList != null)
        {
            foreach (ObjectModuleNamespaceContent nxt in itemList)
            {
                foreach (ContentBase next in nxt.GetContentList())
                {
                    yield return next;
                }
            }
            yield break;
        }
        yield break;
    }

    /// <summary>
    /// A highlighted namespace is yielded before its highlighted descendants. Callers that take the
    /// first element therefore get the namespace when it is highlighted.
    /// </summary>
    internal override IEnumerable<ContentBase> GetHighlightedItems()
    {
        if (itemList != null)
        {
            foreach (ObjectModuleNamespaceContent nxtNS in itemList)
            {
                if (nxtNS.Highlight)
                    yield return nxtNS;
                foreach (ContentBase nxt in nxtNS.GetHighlightedItems())
                {
                    yield return nxt;
                }
            }
            yield break;
        }
        yield break;
    }

    /// <summary>
    /// Builds a settings tree of the form parent content setting, then object module, then
    /// destination. The destination describes where the first highlighted item sits, or is None
    /// when nothing is highlighted.
    /// </summary>
    protected override MathOnlyObj BuildParentTypeSetting()
    {
        MathOnlyObj result = new MathOnlyObj(NamesSettings.ParentContentSetting);

        // build the module settings
        MathOnlyObj module = new MathOnlyObj(NamesSettings.ObjectModule);
        result.Add(module);

        // build the destination settings
        MathOnlyObj destination;

        ContentBase? highlightedItem = GetHighlightedItems().FirstOrDefault();
        if (highlightedItem != null)
            destination = BuildObjectDefinitionParentSetting(highlightedItem);
        else
            destination = new MathOnlyObj(NamesCore.None);

        module.Add(destination);

        return result;
    }

    /// <summary>
    /// Maps the highlighted content to a destination setting. Content whose parent is an object
    /// item becomes an object definition holding the item's name id and a kind: properties,
    /// clauses, type definition or renderings. For example, a highlighted property in item X gives
    /// ObjectDefinition with X's name id and Properties. An unrecognised kind inside an item, or
    /// content that is neither inside an item nor a namespace, gives None. Namespace content gives
    /// ObjectNamespace.
    /// </summary>
    private static MathOnlyObj BuildObjectDefinitionParentSetting(ContentBase highlightedItem)
    {
        MathOnlyObj result = new MathOnlyObj(NamesSettings.ObjectDefinition);

        if (highlightedItem.ParentContent is ObjectModuleItemContent objectContent)
        {
            MathOnlyObj objectName = new MathOnlyObj(objectContent.ObjectItem.Item.NameID);
            MathOnlyObj destinationType;
            if (highlightedItem is MathPropertyContent)
            {
                destinationType = new MathOnlyObj(NamesSettings.Properties);
            }
            else if (highlightedItem is ObjectClauseContent)
            {
                destinationType = new MathOnlyObj(NamesSettings.Clauses);
            }
            else if (highlightedItem is MathTypeExpressionContent)
            {
                destinationType = new MathOnlyObj(NamesSettings.TypeDefinition);
            }
            else if (highlightedItem is RenderingGroupExpressionContent)
            {
                destinationType = new MathOnlyObj(NamesSettings.Renderings);
            }
            else
            {
                // Returns None rather than a partly built object definition, so no object name is
                // reported without a destination kind.
                return new MathOnlyObj(NamesCore.None);
            }
            result.Add(objectName);
            result.Add(destinationType);
            return result;
        }
        else if (highlightedItem is NamespaceExpressionContent || highlightedItem is ObjectModuleNamespaceContent)
        {
            return new MathOnlyObj(NamesSettings.ObjectNamespace);
        }
        return new MathOnlyObj(NamesCore.None);
    }

    #region Command handling

    public override void CommandComplete(IActionCommand command)
    {
        // The base handling runs first, before the module-specific follow-up.
        base.CommandComplete(command);

        switch (command.Command) {
            case ActionCommandType.ObjectModuleNamespaceInsert:
                if (command is ObjectModuleInsertNamespace insertNSCmd)
                    Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => insertNSCmd.SetHighlight()));
                break;
            case ActionCommandType.UpdateModuleObjectName:
                UpdateExtensions();
                break;
        }
    }

    /// <summary>
    /// Reacts to commands completed anywhere in the document. The GoTo commands act only when they
    /// target this container. The other cases refresh the extensions affected by name, item or
    /// namespace changes, rebuild the list, or close this window when the module is no longer
    /// linked. The base handler runs after the switch.
    /// </summary>
    public override void ExternalCommandComplete(IActionCommand command)
    {
        switch (command.Command)
        {
            case ActionCommandType.GoToDefinition:
                GoToDefinition gtDefCmd = (GoToDefinition)command;
                if (gtDefCmd.Container == Container)
                    HighlightItem(gtDefCmd.Item);
                break;
            case ActionCommandType.GoToObject:
                GoToObject gtObjCmd = (GoToObject)command;
                if (gtObjCmd.Container == Container)
                    HighlightItem(gtObjCmd.Item);
                break;
            case ActionCommandType.GoToClause:
                GoToClause gtClseCmd = (GoToClause)command;
                if (gtClseCmd.Container == Container)
                    HighlightClause(gtClseCmd);
                break;
            case ActionCommandType.GoToExpression:
                GoToExpression gtExprCmd = (GoToExpression)command;
                if (gtExprCmd.Container == Container)
                    HighlightGoToExpr(gtExprCmd);
                break;
            case ActionCommandType.ReplaceClauseExpr:
                // When the active link list no longer lists an owner for this container, the
                // module is treated as gone and its window is closed. Otherwise only the
                // extensions are refreshed.
                if (DataProvider.Doc.ActiveLinkList.Owner(Container) == null)
                    DataProvider.FormManager.CloseContainer(Container);
                else
                    UpdateExtensions();
                break;
            case ActionCommandType.FileOpen:
                // Any highlight left from the previous document is cleared before checking whether
                // this container is still owned.
                highlight?.ClearHighlight();
                if (DataProvider.Doc.ActiveLinkList.Owner(Container) == null)
                    DataProvider.FormManager.CloseContainer(Container);
                else
                    UpdateExtensions();
                break;
            case ActionCommandType.ObjectModuleItemInsertProperty:
                UpdateExtensions();
                break;
            case ActionCommandType.UpdateMemberName:
                ActionCommandRenameMember? renameCmd = (command as ActionCommandRenameMember);
                // Only renames of object module containers affect the extensions shown here.
                if ((renameCmd != null) && (renameCmd.Container.MemberType == MemberType.ObjectModule))
                    UpdateExtensions();
                break;
            case ActionCommandType.UpdateModuleObjectName:
                UpdateExtensions();
                break;
            case ActionCommandType.ReplaceTypeExpr:
                DocumentReplaceTypeExpression replaceTypeCmd = (DocumentReplaceTypeExpression)command;
                UpdateExtensions(replaceTypeCmd.ObjectItem.Item.NameID);
                break;
            case ActionCommandType.ObjectModuleItemInsert:
                ObjectModuleInsertObject insertObjectCmd = (ObjectModuleInsertObject)command;
                UpdateExtensions(insertObjectCmd.ItemContent.ObjectItem.Item.NameID);
                break;
            case ActionCommandType.ObjectModuleItemDelete:
                ObjectModuleDeleteObject deleteObjectCmd = (ObjectModuleDeleteObject)command;
                UpdateExtensions(deleteObjectCmd.ItemContent.ObjectItem.Item.NameID);
                break;
            case ActionCommandType.ObjectModuleItemUpdateName:
                ObjectModuleItemUpdateName updateNameCmd = (ObjectModuleItemUpdateName)command;
                // Both the old and the new name are refreshed, so namespaces matching either one
                // are updated when an item is renamed.
                UpdateExtensions(updateNameCmd.OriginalNameId);
                UpdateExtensions(updateNameCmd.ItemContent.ObjectItem.Item.NameID);
                break;
            case ActionCommandType.ObjectModuleNamespaceInsert:
                ObjectModuleInsertNamespace insertCmd = (ObjectModuleInsertNamespace)command;
                // Each object item of the inserted namespace triggers a refresh of the namespaces
                // that match its name.
                foreach (ObjectModuleItemViewModel item in insertCmd.NamespaceContent.Items)
                {
                    ObjectModuleItemContent content = (ObjectModuleItemContent)item.Content;
                    UpdateExtensions(content.ObjectItem.Item.NameID);
                }
                break;
            case ActionCommandType.ObjectModuleNamespaceDelete:
                ObjectModuleDeleteNamespace deleteCmd = (ObjectModuleDeleteNamespace)command;
                foreach (ObjectModuleItemViewModel item in deleteCmd.NamespaceContent.Items)
                {
                    ObjectModuleItemContent content = (ObjectModuleItemContent)item.Content;
                    UpdateExtensions(content.ObjectItem.Item.NameID);
                }
                break;
            case ActionCommandType.DeleteLink:
                ActionCommandDeleteLink linkCmd = (ActionCommandDeleteLink)command;
                UpdateDeletedExtensions(linkCmd.Container);
                break;
            case ActionCommandType.WindowRefreshAll:
                RefreshWindow();
                break;
            case ActionCommandType.UpdateDynamicObjectModules:
                // Rebuilds only when this module is among the regenerated modules.
                if (((UpdateGeneratedObjectModules)command).Modules.FirstOrDefault(m => (m.Module == Module)) != null)
                {
                    RebuildDisplay();
                }
                break;
            case ActionCommandType.UpdateAssignedNotation:
                // The display is rebuilt only when the module contains an item named by
                // NamesSym.Subtypes. The two breaks end the search at the first match.
                Boolean hasSubtypesItem = false;
                foreach (ObjectModuleNamespaceContent namespaceItem in itemList)
                {
                    foreach (ObjectModuleItemViewModel vm in namespaceItem.Items)
                    {
                        ObjectModuleItemContent? moduleItem = vm.Content as ObjectModuleItemContent;
                        if (moduleItem != null)
                        {
                            if (moduleItem.ObjectItem.Item.NameID == NamesSym.Subtypes)
                            {
                                hasSubtypesItem = true;
                                break;
                            }
                        }
                    }
                    if (hasSubtypesItem)
                        break;
                }
                if (hasSubtypesItem)
                {
                    RebuildDisplay();
                }
                break;
            case ActionCommandType.UpdateDocumentSettings:
                // Resolves the container again by its load id after a settings change. If the same
                // container comes back, nothing changes. If a different one comes back, the
                // container and module are swapped and the list and rendering are rebuilt from it.
                MemberContainer? resultObject = DataProvider.Doc.ActiveLinkList.GetByLoadID(container.LoadID);
                if (resultObject != container)
                {
                    if (resultObject == null)  // e.g. undo a LoadID that was added
                        DataProvider.FormManager.CloseContainer(container);
                    else
                    {
                        container = resultObject;
                        Module = (ObjectModule)container.Member;
                        BuildItemList();
                        UpdateRendering();
                    }
                }
                break;
            case ActionCommandType.NotifySave:
                UpdateBeforeSave();
                break;
            case ActionCommandType.HasChanged:
                UpdateRendering();
                break;
            case ActionCommandType.UpdateNotation:
                // Only a notation change aimed at this container marks all of its expressions for
                // re-rendering.
                if (((SetNotation)command).Container == Container)
                {
                    foreach (MathExpressionContent nxt in GetExpressionList())
                        nxt.SetRenderingChanged(true);
                }
                break;
        }
        base.ExternalCommandComplete(command);
    }

    #endregion

    public override MathInfo ToSym()
    {
        // The symbolic form starts from a registered name and has the base content's data added to
        // it.
        MathInfo resultInfo = new MathInfo(MathCommon.NameList.RegisterName("ObjectModule", "UITest"), null, null, Predefined.TypeObject, TypeComparer);
        resultInfo = resultInfo.Add(base.ToSym());

        // The namespace data is added in one of three ways. With no namespaces, nothing is added.
        // A single namespace is added directly. Several namespaces are wrapped in one plain list;
        // for example, three namespaces produce a PlainList of three entries.
        List<MathInfo> symNSList = ToSymData().ToList();
        if (symNSList.Count == 1)
            resultInfo = resultInfo.Add(symNSList[0]);
        else if (symNSList.Count > 0)
            resultInfo = resultInfo.Add(new MathInfo(NamesCore.PlainList, symNSList, null, Predefined.TypeObject, TypeComparer));

        return resultInfo;
    }

    /// <summary>
    /// Yields one symbolic value per namespace, in list order.
    /// </summary>
    internal override IEnumerable<MathInfo> ToSymData()
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            yield return nxt.ToSym();
        }
    }

    #region Paste Data

    /// <summary>
    /// Returns true when the clipboard holds any of the namespace, object item or expression
    /// formats.
    /// </summary>
    internal override bool CanPaste()
    {
        if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.ObjectModuleNamespace))
            return true;
        if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.ObjectModuleItem))
            return true;
        if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.ObjectModuleItem))
            return true;
        if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.Expression))
            return true;
        if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.Expression))
            return true;
        return false;
    }

    /// <summary>
    /// Nothing is pasted unless the content is editable. A namespace on the clipboard takes
    /// priority over anything else. Failing that, the paste is delegated to the active content when
    /// it is not this module itself.
    /// </summary>
    internal override bool PasteDefault()
    {
        if (Editable)
        {
            if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.ObjectModuleNamespace))
            {
                ObjectModuleNamespaceContent namespaceItemContent = new ObjectModuleNamespaceContent(PelvetroClipboard.GetObjectModuleNamespace(), this);
                // The last highlighted namespace, in highlight order, sets the insert position.
                ObjectModuleNamespaceContent? contentNamespace = GetHighlightedItems().Where(nxt => nxt is ObjectModuleNamespaceContent).Cast<ObjectModuleNamespaceContent>().LastOrDefault();
                // The new namespace goes at the index of that highlighted namespace, or at the end
                // when none is highlighted. For example, with three namespaces and the one at
                // index 1 highlighted, the paste goes to index 1. With none highlighted, it goes
                // to index 3.
                int index = Module.Count;
                if (contentNamespace != null)
                    index = Module.IndexOf(contentNamespace.ModuleNamespace);
                // The old highlight is cleared before the insert command runs.
                ClearHighlight();
                ObjectModuleInsertNamespace cmd = new ObjectModuleInsertNamespace(namespaceItemContent, index, this);
                ProcessCommand(cmd);
                ProcessCommand(new NotifyHighlightChange(false));
                return true;
            }
            if ((ActiveContent != this) && (ActiveContent.PasteDefault()))
                return true;
        }
        return false;
    }

    #endregion

    #region External 'Command' support

    /// <summary>
    /// Adds this module's bindings to the base set. Adding and removing a rendering function share
    /// a single availability check.
    /// </summary>
    internal override CommandBindingCollection SetupCommands()
    {
        CommandBindingCollection result = base.SetupCommands();

        result.Add(new CommandBinding(CommandList.EnterCommand, ExecuteEnter, CanExecuteEnter));
        result.Add(new CommandBinding(CommandList.InsertCommand, ExecuteInsert, CanExecuteInsert));
        result.Add(new CommandBinding(CommandList.CtrlInsertCommand, ExecuteCtrlInsert, CanExecuteCtrlInsert));
        result.Add(new CommandBinding(CommandList.AddPropertyCommand, ExecuteAddProperty, CanExecuteAddProperty));
        result.Add(new CommandBinding(CommandList.AddRenderingCommand, ExecuteAddRendering, CanExecuteAddRendering));
        result.Add(new CommandBinding(CommandList.AddRenderingNameCommand, ExecuteAddRenderingName, CanExecuteAddRenderingName));
        result.Add(new CommandBinding(CommandList.AddRenderingFunctionCommand, ExecuteAddRenderingFunction, CanExecuteChangeRenderingFunction));
        result.Add(new CommandBinding(CommandList.RemoveRenderingFunctionCommand, ExecuteRemoveRenderingFunction, CanExecuteChangeRenderingFunction));
        result.Add(new CommandBinding(CommandList.EditRenderingCommand, ExecuteEditRendering, CanExecuteEditRendering));
        result.Add(new CommandBinding(CommandList.DisableClauseCommand, ExecuteDisableClause, CanExecuteDisableClause));
        result.Add(new CommandBinding(CommandList.SelectItemInDocumentExplorer, ExecuteSelectItemInDocumentExplorer));
        return result;
    }

    // Events for external commands

    private void CanExecuteEnter(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
        e.Handled = true;
    }

    /// <summary>
    /// Replays the command as a Return key press, so it follows the same path as typing the key.
    /// Read-only content shows a message instead.
    /// </summary>
    private void ExecuteEnter(object sender, ExecutedRoutedEventArgs e)
    {
        if (Editable)
            KeyDown(new ProcessKeyGesture(new PelvetroKeyGesture(Key.Return, ModifierKeys.None)));
        else
            NotEditableMessage();
        e.Handled = true;
    }

    private void CanExecuteInsert(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
        e.Handled = true;
    }

    /// <summary>
    /// Replays the command as an unmodified Insert key press. Read-only content shows a message
    /// instead.
    /// </summary>
    private void ExecuteInsert(object sender, ExecutedRoutedEventArgs e)
    {
        if (Editable)
            KeyDown(new ProcessKeyGesture(new PelvetroKeyGesture(Key.Insert, ModifierKeys.None)));
        else
            NotEditableMessage();
        e.Handled = true;
    }

    private void CanExecuteCtrlInsert(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
        e.Handled = true;
    }

    /// <summary>
    /// Replays the command as Ctrl+Insert through the key handler. Read-only content shows a
    /// message instead.
    /// </summary>
    private void ExecuteCtrlInsert(object sender, ExecutedRoutedEventArgs e)
    {
        if (Editable)
            KeyDown(new ProcessKeyGesture(new PelvetroKeyGesture(Key.Insert, ModifierKeys.Control)));
        else
            NotEditableMessage();
        e.Handled = true;
    }

    private void CanExecuteAddProperty(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
        e.Handled = true;
    }


    /// <summary>
    /// Appends a property to the object item that is active, or that contains the active content.
    /// The index equals the current property count; for example, with two properties the new one
    /// goes to index 2, after them. The command is processed by the item content, and then a
    /// highlight change is announced.
    /// </summary>
    private void ExecuteAddProperty(object sender, ExecutedRoutedEventArgs e)
    {
        if (Editable)
        {
            ObjectModuleItemContent? updateContent = GetItemContent();
            if (updateContent != null)
            {
                int index = updateContent.ObjectItem.Item.Properties.Count();

                ObjectModuleItemInsertProperty insertPropCmd = new ObjectModuleItemInsertProperty(null, index, updateContent);
                updateContent.ProcessCommand(insertPropCmd);
                ProcessCommand(new NotifyHighlightChange(false));
            }
        }
        else
            NotEditableMessage();
        e.Handled = true;
    }

    /// <summary>
    /// An active object item always enables the command. Otherwise the rendering group is found
    /// from the active group, the group's expression, or a rendering item. The command is enabled
    /// only when the parameter is an int id that this group does not already have. Without a group
    /// or an int parameter, CanExecute stays false.
    /// </summary>
    private void CanExecuteAddRendering(object sender, CanExecuteRoutedEventArgs e)
    {
        if (ActiveContent is ObjectModuleItemContent)
            e.CanExecute = true;
        else
        {
            ObjectModuleRenderingGroupContent? activeGroupContent = null;
            if (ActiveContent is RenderingGroupExpressionContent activeRenderingGroupExprC)
            {
                if (activeRenderingGroupExprC.ParentContent is ObjectModuleRenderingGroupContent parentGroup)
                    activeGroupContent = parentGroup;
            }
            else if (ActiveContent is ObjectModuleRenderingGroupContent groupContent)
                activeGroupContent = groupContent;
            else if (ActiveContent is ObjectModuleRenderingItemContent itemContent)
            {
                if (itemContent.ParentContent is ObjectModuleRenderingGroupContent groupParent)
                    activeGroupContent = groupParent;
            }

            if ((activeGroupContent != null) && (e.Parameter is int insertId))
            {
                e.CanExecute = !activeGroupContent.HasRendering(insertId);
            }
        }
        e.Handled = true;
    }

    private void ExecuteAddRendering(object sender, ExecutedRoutedEventArgs e)
    {
        if (Editable)
        {
            ObjectModuleRenderingGroupContent? updateGroup = null;

            // The command parameter must be an int rendering id; any other parameter makes this
            // cast throw.
            int insertId = (int)e.Parameter;

            if (ActiveContent is ObjectModuleItemContent itemContent)
            {
                // On an object item, the first rendering group that lacks this id is used.
                foreach (ObjectModuleRenderingGroupViewModel item in itemContent.Renderings.RenderingGroupList)
                {
                    ObjectModuleRenderingGroupContent renderingGroupContent = (ObjectModuleRenderingGroupContent)item.Content;
                    if (!renderingGroupContent.HasRendering(insertId))
                    {
                        updateGroup = renderingGroupContent;
                        break;
                    }
                }

                // When every group already has the id, or there are no groups, a new group holding
                // an empty box is inserted at index 0. It is used only if the insert succeeds. The
                // wait lets the display catch up before the rendering is added.
                if (updateGroup == null)
                {
                    int index = 0;
                    ObjectModuleItemInsertRenderingGroup insertCmd = new ObjectModuleItemInsertRenderingGroup(new MathOnlyObj(NamesObjectDefinition.RenderingDefinition){ MathCommon.NewEmptyBox() }, index, itemContent.Renderings);
                    itemContent.Renderings.ProcessCommand(insertCmd);
                    if (insertCmd.Status == ActionCommandStatus.Success)
                        updateGroup = insertCmd.NewGroup;
                    UICommon.WaitForDisplay();
                }
            }
            else if (ActiveContent is RenderingGroupExpressionContent activeRenderingGroupExprC)
            {
                if (activeRenderingGroupExprC.ParentContent is ObjectModuleRenderingGroupContent parentGroup)
                    updateGroup = parentGroup;
            }
            else if (ActiveContent is ObjectModuleRenderingItemContent renderingItemContent)
            {
                if (renderingItemContent.ParentContent is ObjectModuleRenderingGroupContent groupParent)
                    updateGroup = groupParent;
            }
            else if (ActiveContent is ObjectModuleRenderingGroupContent groupContent)
                updateGroup = groupContent;

            // The rendering is added under the owning item's name id. If no group could be
            // resolved, nothing happens.
            updateGroup?.AddRendering(updateGroup.ObjectItem.Item.NameID, insertId);
        }
        else
            NotEditableMessage();
    }

    /// <summary>
    /// Enabled when the active content is a rendering group, a group's expression, a rendering
    /// container or an object item.
    /// </summary>
    private void CanExecuteAddRenderingName(object sender, CanExecuteRoutedEventArgs e)
    {
        if (ActiveContent is RenderingGroupExpressionContent)
            e.CanExecute = true;
        else if (ActiveContent is ObjectModuleRenderingGroupContent)
            e.CanExecute = true;
        else if (ActiveContent is ObjectModuleRenderingContent)
            e.CanExecute = true;
        else if (ActiveContent is ObjectModuleItemContent)
            e.CanExecute = true;
        e.Handled = true;
    }

    /// <summary>
    /// Walks up from the active content to the renderings container: a group's expression goes
    /// through its group, a group goes through its parent, and an object item uses its renderings.
    /// A new group holding an empty box is then inserted at index 0 of that container.
    /// </summary>
    private void ExecuteAddRenderingName(object sender, ExecutedRoutedEventArgs e)
    {
        if (Editable)
        {
            ObjectModuleRenderingContent? updateContent = null;
            if (ActiveContent is RenderingGroupExpressionContent activeRenderingGroupExprC)
            {
                if (activeRenderingGroupExprC.ParentContent is ObjectModuleRenderingGroupContent parentGroup)
                {
                    if (parentGroup.ParentContent is ObjectModuleRenderingContent renderingContent)
                        updateContent = renderingContent;
                }
            }
            else if (ActiveContent is ObjectModuleRenderingGroupContent groupContent)
            {
                if (groupContent.ParentContent is ObjectModuleRenderingContent renderingContent)
                    updateContent = renderingContent;
            }
            else if (ActiveContent is ObjectModuleRenderingContent renderingContent)
                updateContent = renderingContent;
            else if (ActiveContent is ObjectModuleItemContent itemContent)
                updateContent = itemContent.Renderings;

            if (updateContent != null)
            {
                int index = 0;
                ObjectModuleItemInsertRenderingGroup insertCmd = new ObjectModuleItemInsertRenderingGroup(new MathOnlyObj(NamesObjectDefinition.RenderingDefinition) { MathCommon.NewEmptyBox() }, index, updateContent);
                updateContent.ProcessCommand(insertCmd);
            }
        }
        else
            NotEditableMessage();
    }

    /// <summary>
    /// Enabled only when a rendering group, or a rendering group's expression, is active.
    /// </summary>
    private void CanExecuteChangeRenderingFunction(object sender, CanExecuteRoutedEventArgs e)
    {
        if (ActiveContent is ObjectModuleRenderingGroupContent)
            e.CanExecute = true;
        else if (ActiveContent is RenderingGroupExpressionContent)
            e.CanExecute = true;
        e.Handled = true;
    }

    /// <summary>
    /// Resolves the rendering group from the active content, or from the parent of the active group
    /// expression, then adds a rendering function to it and announces the highlight change.
    /// </summary>
    private void ExecuteAddRenderingFunction(object sender, ExecutedRoutedEventArgs e)
    {
        if (Editable)
        {
            ObjectModuleRenderingGroupContent? updateGroup = null;

            if (ActiveContent is RenderingGroupExpressionContent activeRenderingGroupExprC)
            {
                if (activeRenderingGroupExprC.ParentContent is ObjectModuleRenderingGroupContent parentGroup)
                    updateGroup = parentGroup;
            }
            else if (ActiveContent is ObjectModuleRenderingGroupContent groupContent)
                updateGroup = groupContent;
            if (updateGroup != null)
            {
                ObjectModuleItemAddRenderingFunction addFunctionCmd = new ObjectModuleItemAddRenderingFunction(updateGroup);
                ProcessCommand(addFunctionCmd);
                ProcessCommand(new NotifyHighlightChange(false));
            }
        }
        else
            NotEditableMessage();
    }

    /// <summary>
    /// Resolves the rendering group in the same way as adding a function, then removes its
    /// rendering function and announces the highlight change.
    /// </summary>
    private void ExecuteRemoveRenderingFunction(object sender, ExecutedRoutedEventArgs e)
    {
        if (Editable)
        {
            ObjectModuleRenderingGroupContent? updateGroup = null;

            if (ActiveContent is RenderingGroupExpressionContent activeRenderingGroupExprC)
            {
                if (activeRenderingGroupExprC.ParentContent is ObjectModuleRenderingGroupContent parentGroup)
                    updateGroup = parentGroup;
            }
            else if (ActiveContent is ObjectModuleRenderingGroupContent groupContent)
                updateGroup = groupContent;

            if (updateGroup != null)
            {
                ObjectModuleItemDeleteRenderingFunction deleteFunctionCmd = new ObjectModuleItemDeleteRenderingFunction(updateGroup);
                ProcessCommand(deleteFunctionCmd);
                ProcessCommand(new NotifyHighlightChange(false));
            }
        }
        else
            NotEditableMessage();
    }

    /// <summary>
    /// Only an active rendering item can be edited.
    /// </summary>
    private void CanExecuteEditRendering(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = (ActiveContent is ObjectModuleRenderingItemContent);
        e.Handled = true;
    }

    private void ExecuteEditRendering(object sender, ExecutedRoutedEventArgs e)
    {
        if (Editable)
        {
            if (ActiveContent is ObjectModuleRenderingItemContent renderingItemContent)
                renderingItemContent.Edit();
        }
        else
            NotEditableMessage();
    }

    /// <summary>
    /// Highlighted object items are tested first, and only those that have a function count. Any
    /// highlighted clause also enables the command.
    /// </summary>
    private void CanExecuteDisableClause(object sender, CanExecuteRoutedEventArgs e)
    {
        // check if we have an item with a function
        if (GetHighlightedObjectItems().Where(nxt => nxt.ObjectItem.Item.Function != null).Any())
        {
            e.CanExecute = true;
        }
        else if (GetHighlightedClauses().Count > 0)
        {
            e.CanExecute = true;
        }
        e.Handled = true;
    }

    /// <summary>
    /// Toggles clauses. Highlighted object items take priority over highlighted clauses. The new
    /// state is the opposite of the first entry's state and is applied to every entry, so a mixed
    /// selection becomes uniform. For example, with item A enabled and item B disabled, both end up
    /// disabled.
    /// </summary>
    private void ExecuteDisableClause(object sender, ExecutedRoutedEventArgs e)
    {
        if (Editable)
        {
            //update all highlighted items
            List<ObjectModuleItemContent> items = GetHighlightedObjectItems();
            if (items.Count() > 0)
            {
                bool enabled = !items[0].ClausesEnabled;
                foreach (ObjectModuleItemContent nxt in items)
                {
                    ObjectModuleItemEnableClauses enableClauseCmd = new ObjectModuleItemEnableClauses(nxt, enabled);
                    ProcessCommand(enableClauseCmd);
                }
            }
            else
            {
                List<ObjectClauseContent> clause = GetHighlightedClauses();
                if (clause.Count > 0)
                {
                    bool enabled = !clause[0].Enabled;
                    foreach (ObjectClauseContent nxt in clause)
                    {
                        ObjectModuleItemEnableClause enableClauseCmd = new ObjectModuleItemEnableClause(nxt, enabled);
                        ProcessCommand(enableClauseCmd);
                    }
                }
            }
        }
        else
            NotEditableMessage();
    }

    /// <summary>
    /// Scans all expressions, not just the highlighted items, for clause contents that are
    /// highlighted.
    /// </summary>
    private List<ObjectClauseContent> GetHighlightedClauses()
    {
        return GetExpressionList().Where(nxt => ((nxt is ObjectClauseContent) && (nxt.HasHighlight()))).Cast<ObjectClauseContent>().ToList();
    }

    /// <summary>
    /// Keeps only the object items among the highlighted contents, in highlight order.
    /// </summary>
    private List<ObjectModuleItemContent> GetHighlightedObjectItems()
    {
        return GetHighlightedItems().Where(nxt => (nxt is ObjectModuleItemContent)).Cast<ObjectModuleItemContent>().ToList();
    }

    /// <summary>
    /// Asks the document explorer to select this module's container by its id.
    /// </summary>
    private void ExecuteSelectItemInDocumentExplorer(object sender, ExecutedRoutedEventArgs e)
    {
        SelectItemInDocumentExplorer cmd = new SelectItemInDocumentExplorer(container.ID);
        ProcessCommand(cmd);
    }
    #endregion

    /// <summary>
    /// Appends a new namespace at the end of the list; the null argument means no prepared content
    /// is passed. A highlight change is then announced.
    /// </summary>
    internal override bool Insert()
    {
        ObjectModuleInsertNamespace cmd = new ObjectModuleInsertNamespace(null, itemList.Count, this);
        ProcessCommand(cmd);
        ProcessCommand(new NotifyHighlightChange(false));
        return true;
    }

    #region Key navigation

    /// <summary>
    /// The key is offered to each namespace in order, and the first one that handles it ends the
    /// search.
    /// </summary>
    internal override bool UpArrowShift()
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            if (nxt.UpArrowShift())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Shift+Down is offered to each namespace in turn, and handling stops at the first one that
    /// accepts it.
    /// </summary>
    internal override bool DownArrowShift()
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            if (nxt.DownArrowShift())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Ctrl+Up is passed along in the same first-handler-wins way. The result is false when no
    /// namespace accepts it.
    /// </summary>
    internal override bool UpArrowCtrl()
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            if (nxt.UpArrowCtrl())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Ctrl+Down is offered to each namespace in order. The result is false when none of them
    /// handles it.
    /// </summary>
    internal override bool DownArrowCtrl()
    {
        foreach (ObjectModuleNamespaceContent nxt in itemList)
        {
            if (nxt.DownArrowCtrl())
                return true;
        }
        return false;
    }

    #endregion
}
