/*
 * Maps a document container of positioned objects to one list entry with a child entry per object,
 * and hands function results back to the document. The constructor builds the children in
 * container order. GetProcessExpr joins their expressions into one list expression. ProcessResult
 * either updates the existing children in place, walking the result's parameters against the
 * entries, or inserts the result as new content and deletes the whole container. Every document
 * change goes through ProcessCommand with a ProcessInfo, so changes from one result share the same
 * group info.
 */
using System.Linq;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF;

internal class ProcessContentListEntryDocument : ProcessListEntryDocumentBase
{
    /// <summary>
    /// The document module that owns the container; it is used to look up the positioned content of
    /// each child object and of the container itself.
    /// </summary>
    readonly DocumentModuleContent docContent;
    readonly ExpressionContainerContent containerContent;

    internal override PositionedPaintObj OriginalObject => containerContent.ExprContainer;

    public ProcessContentListEntryDocument(ExpressionContainerContent containerContent, CommandFunctionInfo functionInfo) : base(functionInfo, NamesActiveDotRegions.ContentList)
    {
        this.containerContent = containerContent;
        // The null-forgiving cast assumes the container's parent content is a
        // DocumentModuleContent; with any other parent, docContent is null and the loop below
        // fails on it.
        docContent = (containerContent.ParentContent as DocumentModuleContent)!;

        // Entries are added in the container's own order, so entries[i] lines up with the
        // container's i-th child, and ReplaceContentList relies on that.
        foreach (PositionedPaintObj childParamObj in containerContent.ExprContainer)
        {
            var childContent = docContent.GetPositionedContent(childParamObj);

            AddEntry(BuildEntryDocument(childContent, functionInfo));
        }
    }

    internal override EditableContentBase? GetModule()
    {
        return containerContent.ParentContent as EditableContentBase;
    }

    /// <summary>
    /// Returns the first child locator that is not null. If no child has one, the locator points at
    /// the container itself.
    /// </summary>
    internal override ILocator? GetAutocompleteLocator()
    {
        foreach (var entry in entries)
        {
            var locator = entry.GetAutocompleteLocator();

            if (locator != null)
                return locator;
        }

        return new ContainerLocator(containerContent, GetModule()!);
    }

    /// <summary>
    /// The container is first detached from its parent container, then the children are deleted
    /// through the base Delete, and only then is the container's own positioned content removed.
    /// </summary>
    internal override void Delete(ProcessInfo info)
    {
        if (containerContent.ExprContainer.ParentObj is ExpressionContainer container)
            ProcessCommand(new DocumentRemoveFromContainer(containerContent.ExprContainer, container), info);

        base.Delete(info);

        ProcessCommand(new DocumentDeletePositionedContent(containerContent), info);
    }

    /// <summary>
    /// Each child contributes one parameter, in entry order. Highlight property 1 marks a
    /// highlighted container. The expression goes through CollapseLists only when neither the
    /// container nor any ancestor is highlighted.
    /// </summary>
    internal override MathOnlyObj GetProcessExpr()
    {
        var expr = new MathOnlyObj(objectNameId);
        
        foreach (var entry in entries)
        {
            expr.Add(entry.GetProcessExpr());
        }

        if (containerContent.ExprContainer.IsHighlighted())
            expr.SetHighlightProperty(1);

        if (!IsInHighlight())
            return CollapseLists(expr);
        
        return expr;
    }

    /// <summary>
    /// Walks up the ParentObj chain from the container and stops at the first object that is not a
    /// PositionedPaintObj.
    /// </summary>
    private bool IsInHighlight()
    {
        var obj = containerContent.ExprContainer;

        while (obj != null)
        {
            if (obj.IsHighlighted())
                return true;
            
            obj = obj.ParentObj as PositionedPaintObj;   
        }

        return false;
    }

    /// <summary>
    /// When a result cannot replace the children in place, it is inserted as new content and the
    /// old list is deleted. This happens only if no error was recorded, including the parameter
    /// count error that CanReplaceParameters may have just added.
    /// </summary>
    internal override void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo? groupInfo)
    {
        var info = GetInfo(groupInfo);
        resultExpr = CorrectResultExpr(resultExpr, objectNameId);

        if (CanReplaceParameters(resultExpr))
        {
            ReplaceContentList(resultExpr, info);
        }
        else if (!functionInfo.ErrorMessage.HasError)
        {
            InsertDocumentResult(resultExpr, info);
            Delete(info);
        }
    }

    /// <summary>
    /// Rules out in-place replacement when both the result and the container are highlighted.
    /// Otherwise it needs a ContentList result whose parameters account for exactly as many entries
    /// as this list has.
    /// </summary>
    private bool CanReplaceParameters(MathOnlyObj resultExpr)
    {
        if (resultExpr.HasHighlightProperty() && containerContent.ExprContainer.IsHighlighted())
            return false;

        if (resultExpr.NameID == NamesActiveDotRegions.ContentList)
        {
            if (!ValidParameterCount(resultExpr))
            {
                var name = MathCommon.NameList.GetName(functionInfo.FunctionNameId);

                functionInfo.ErrorMessage.AddError($"The ContentList returned by the function {name} must represent the same number of parameters as the ContentList passed to the function.");
                return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Walks the result's parameters while two cursors advance. resultIndex points into entries,
    /// and newInfo.ParentIndex is the position inside the container. Items(n) keeps n entries and
    /// moves both cursors by n. DeleteItems(n) deletes n entries and moves only resultIndex.
    /// InsertItem(x) inserts x and moves only ParentIndex. Any other parameter replaces the current
    /// entry and moves both by one.
    /// </summary>
    private void ReplaceContentList(MathOnlyObj resultExpr, ProcessInfo info)
    {
        var container = containerContent.ExprContainer;
        var parentContainer = container.ParentObj as ExpressionContainer;
        var newInfo = new ProcessInfo(info)
        {
            ParentContainer = container,
            ParentIndex = 0
        };

        // Keeps the container expression's highlight property in step with the result: it is set
        // when only the result has one and cleared when only the container has one.
        if (resultExpr.HasHighlightProperty() && !container.ContainerExpr.HasHighlightProperty())
            container.ContainerExpr.SetHighlightProperty(1);
        else if (!resultExpr.HasHighlightProperty() && container.ContainerExpr.HasHighlightProperty())
            container.ContainerExpr.ClearHighlightProperty();

        int resultIndex = 0;

        foreach (var parameter in resultExpr)
        {
            if (parameter.NameID == NamesActiveDotRegions.Items && parameter.ParameterCount == 1)
            {
                // Indexing the list throws ArgumentOutOfRangeException when resultIndex has run
                // past the entries.
                _ = entries[resultIndex];

                int paramCount = GetEntryCount(parameter.Parameter(1));
                resultIndex += paramCount;
                newInfo.ParentIndex += paramCount;
            }
            else if (parameter.NameID == NamesActiveDotRegions.DeleteItems && parameter.ParameterCount == 1)
            {
                int count = GetEntryCount(parameter.Parameter(1));

                // Each deletion uses newInfo, whose ParentIndex points at the first removed slot.
                for (int i = 0; i < count; i++)
                {
                    entries[i + resultIndex].Delete(newInfo);
                }
                resultIndex += count;

            }
            else if (parameter.NameID == NamesActiveDotRegions.InsertItem && parameter.ParameterCount == 1)
            {
                var toInsert = parameter.Parameter(1);

                InsertDocumentResult(toInsert, newInfo);

                newInfo.ParentIndex += 1;
            }
            else
            {
                entries[resultIndex].ProcessResult(parameter, newInfo.GroupInfo);
                newInfo.ParentIndex += 1;

                resultIndex++;
            }
        }

        // A container left with no child or one child is unwrapped. Its child is removed from it,
        // the container's positioned content is deleted, and in the parent container the child
        // takes the container's place.
        if (container.Count < 2)
        {
            var singleContent = container.FirstOrDefault();

            if (singleContent != null)
                ProcessCommand(new DocumentRemoveFromContainer(singleContent, container), newInfo);
            
            var positionedContent = docContent.GetPositionedContent(container);
            
            if(positionedContent != null)
                ProcessCommand(new DocumentDeletePositionedContent(positionedContent), newInfo);

            if (parentContainer != null && singleContent != null)
                ProcessCommand(new DocumentReplaceInContainer(container, singleContent, parentContainer), newInfo);
        }
    }

    internal override ExpressionContainer? GetParentContainer()
    {
        return containerContent.ExprContainer.ParentObj as ExpressionContainer;
    }

    /// <summary>
    /// Returns -1 when the container is not inside another container.
    /// </summary>
    internal override int GetParentContainerIndex()
    {
        var container = GetParentContainer();

        if (container == null)
            return -1;

        return container.IndexOf(containerContent.ExprContainer);
    }
}
