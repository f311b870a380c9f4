/*
 * Shared base for process entries that stand for objects in a document. It adds abstract position
 * and parent-container members and the methods that turn a result expression into new document
 * content. InsertDocumentResult picks a builder from the result's name and parameter count. The
 * list builders call it again for each parameter, so nested lists become nested containers. Each
 * builder first issues a DocumentInsertPositionedContent command and then, when the info names a
 * parent container, a DocumentAddToContainer at info.ParentIndex.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF;

public abstract class ProcessEntryDocumentBase : ProcessEntryBase
{
    internal abstract PositionedPaintObj OriginalObject { get; }
    internal abstract double AbsX { get; }
    internal abstract double AbsY { get; }

    internal abstract ExpressionContainer? GetParentContainer();
    internal abstract int GetParentContainerIndex();

    protected ProcessEntryDocumentBase(CommandFunctionInfo functionInfo) : base(functionInfo)
    {
    }

    protected override ProcessInfo GetInfo(CommandGroupInfo? groupInfo)
    {
        var module = GetModule();

        return new ProcessInfo(this, module, groupInfo);
    }

    /// <summary>
    /// ContentList with 0 or 1 parameter becomes one plain expression, and with 2 or more it
    /// becomes a container. ItemList spreads its items into the current parent. FormattedRegion
    /// needs exactly 2 parameters, format and content. Every other result becomes a plain
    /// expression.
    /// </summary>
    protected PositionedPaintObj InsertDocumentResult(MathOnlyObj resultExpr, ProcessInfo info)
    {
        if (resultExpr.NameID == NamesActiveDotRegions.ContentList)
        {
            if (resultExpr.ParameterCount <= 1)
                return InsertNewExpression(resultExpr, info);

            return InsertNewContentListContainer(resultExpr, info);
        }

        if (resultExpr.NameID == NamesActiveDotRegions.ItemList)
        {
            return InsertNewItems(resultExpr, info);
        }

        if (resultExpr.NameID == NamesActiveDotRegions.FormattedRegion && resultExpr.ParameterCount == 2)
        {
            return InsertNewFormattedContent(resultExpr, info);
        }
        
        return InsertNewExpression(resultExpr, info);
    }
    
    /// <summary>
    /// Places a copy of resultExpr with its top-left corner at info.X and info.Y.
    /// </summary>
    protected PositionedPaintObj InsertNewExpression(MathOnlyObj resultExpr, ProcessInfo info)
    {
        var module = GetModule();

        var newExpr = new SymExpression(new MathOnlyObj(resultExpr));
        newExpr.LocateAt(info.X, info.Y, DispBoxCorner.TL);

        var content = new MathExpressionContent(newExpr, module);

        ProcessCommand(new DocumentInsertPositionedContent(content), info);
        AddToParent(newExpr, info);

        return newExpr;
    }

    /// <summary>
    /// The container is inserted before its children, and it joins the outer parent only after
    /// them. Children stack downward: each one moves Y by its YSize plus MathCommon.InsertSpacing.
    /// For example, two children 20 high with spacing 5 start at Y and at Y+25.
    /// </summary>
    protected PositionedPaintObj InsertNewContentListContainer(MathOnlyObj resultExpr, ProcessInfo info)
    {
        var module = GetModule();

        var newContainer = new ExpressionContainer(NamesRegions.ContentList);
        newContainer.LocateAt(info.X, info.Y, DispBoxCorner.TL);

        if (resultExpr.GetHighlightProperty() != null)
            newContainer.SetHighlight(true);

        var content = new ExpressionContainerContent(newContainer, module);

        ProcessCommand(new DocumentInsertPositionedContent(content), info);
        var newInfo = new ProcessInfo(info)
        {
            ParentContainer = newContainer
        };

        for (int i = 1; i <= resultExpr.ParameterCount; i++)
        {
            var docResult = InsertDocumentResult(resultExpr.Parameter(i), newInfo);

            // A null result from an ItemList child adds no height.
            newInfo.Y += docResult != null ? docResult.YSize + MathCommon.InsertSpacing : 0;
            newInfo.ParentIndex += 1;
        }

        AddToParent(newContainer, info);

        return newContainer;
    }

    /// <summary>
    /// Changes the caller's info, so Y and ParentIndex stay advanced after this returns. The module
    /// display is regenerated after each insertion, before that item's YSize is read. It always
    /// returns null.
    /// </summary>
    protected PositionedPaintObj? InsertNewItems(MathOnlyObj resultExpr, ProcessInfo info)
    {
        var module = GetModule();

        for (int i = 1; i <= resultExpr.ParameterCount; i ++)
        {
            var parameter = new MathOnlyObj(resultExpr.Parameter(i));

            var docResult = InsertDocumentResult(parameter, info);

            module.GenerateDisplay(true);

            info.Y += docResult != null ? docResult.YSize + MathCommon.InsertSpacing : 0;
            info.ParentIndex += 1;
        }

        return null;
    }

    /// <summary>
    /// A format expression that Formatting.Add rejects is reported as an error, and the content is
    /// still inserted without it.
    /// </summary>
    protected PositionedPaintObj InsertNewFormattedContent(MathOnlyObj resultExpr, ProcessInfo info)
    {
        var module = GetModule();

        var formatExpr = resultExpr.Parameter(1);
        var contentExpr = resultExpr.Parameter(2);

        var newContainer = new ExpressionContainer(NamesRegions.FormattedRegion);
        if (!newContainer.Formatting.Add(formatExpr))
            functionInfo.ErrorMessage.AddError($"The format expression \"{formatExpr}\" is invalid and will be ignored");

        newContainer.LocateAt(info.X, info.Y, DispBoxCorner.TL);

        if (resultExpr.HasHighlightProperty())
            newContainer.SetHighlight(true);

        var content = new ExpressionContainerContent(newContainer, module);

        ProcessCommand(new DocumentInsertPositionedContent(content), info);

        var newInfo = new ProcessInfo(info)
        {
            ParentContainer = newContainer
        };

        InsertDocumentResult(contentExpr, newInfo);
        AddToParent(newContainer, info);
       
        return newContainer;
    }

    /// <summary>
    /// Does nothing when no parent container is set, so the object stays a free positioned object
    /// in the document.
    /// </summary>
    private void AddToParent(PositionedPaintObj positionedObj, ProcessInfo info)
    {
        if (info.ParentContainer != null)
            ProcessCommand(new DocumentAddToContainer(positionedObj, info.ParentContainer, info.ParentIndex), info);
    }
}
