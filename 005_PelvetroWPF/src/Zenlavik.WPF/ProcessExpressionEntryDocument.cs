/*
 * Wraps one math expression content in the document as a process entry. The entry can act on the
 * whole expression or on a part of it chosen by a MathLocation. The location is chosen at
 * construction: it is either passed in, or found from the highlight when the function takes a
 * highlight parameter, or left empty, which means the root. GetProcessExpr reads the expression at
 * that location. ProcessResult compares the result with it and does nothing when they match. Some
 * results at the root turn into new document content. Any other result is applied as a replace
 * command on the original content.
 */
using System.Collections.Generic;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF;

internal class ProcessExpressionEntryDocument : ProcessEntryDocumentBase
{
    /// <summary>
    /// The content this entry edits. Its HighlightExpression supplies position, parent container
    /// and the current expression.
    /// </summary>
    public MathExpressionContent OriginalExpr { get; private set; }

    internal override double AbsX => OriginalExpr.HighlightExpression.AbsX;
    internal override double AbsY => OriginalExpr.HighlightExpression.AbsY;
    internal override PositionedPaintObj OriginalObject => OriginalExpr.HighlightExpression;

    /// <summary>
    /// Path to the part of the expression being processed. An empty location (Count 0) means the
    /// whole expression.
    /// </summary>
    private MathLocation? location;

    public ProcessExpressionEntryDocument(MathExpressionContent originalExpr, CommandFunctionInfo functionInfo) : base(functionInfo)
    {
        OriginalExpr = originalExpr;
        SetLocation(functionInfo.ParameterType);
    }

    public ProcessExpressionEntryDocument(MathExpressionContent originalExpr, MathLocation location, CommandFunctionInfo functionInfo) : base(functionInfo)
    {
        OriginalExpr = originalExpr;
        this.location = location;
    }

    /// <summary>
    /// Walks up the ParentContent chain to the nearest EditableContentBase and returns null when
    /// there is none.
    /// </summary>
    internal override EditableContentBase? GetModule()
    {
        var content = OriginalExpr.ParentContent;
        
        while (content != null)
        {
            if (content is EditableContentBase module)
                return module;

            content = content.ParentContent;
        }

        return null;
    }

    /// <summary>
    /// A locator is produced only when the content has a SubExpr, and it is located relative to the
    /// highlight expression.
    /// </summary>
    internal override ILocator? GetAutocompleteLocator()
    {
        if (OriginalExpr.SubExpr != null)
        {
            var subLocation = MathLocation.Create(OriginalExpr.HighlightExpression.MathExpr, OriginalExpr.SubExpr.MathExpr);
            return new ExpressionLocator(OriginalExpr, subLocation, GetModule());
        }

        return null;
    }

    protected override ProcessInfo GetInfo(CommandGroupInfo groupInfo)
    {
        return new ProcessInfo(this, OriginalExpr, groupInfo);
    }

    internal override MathExpressionContent GetFirstContent()
    {
        return OriginalExpr;
    }

    internal override bool Contains(MathExpressionContent exprContent)
    {
        return exprContent == OriginalExpr;
    }

    /// <summary>
    /// Returns a copy of the part at location, so a change to the result leaves the document
    /// expression as it is.
    /// </summary>
    internal override MathOnlyObj GetProcessExpr()
    {
        return new MathOnlyObj(location!.Get(OriginalExpr.HighlightExpression.MathExpr));
    }

    /// <summary>
    /// The expression is detached from its container before its positioned content is deleted.
    /// </summary>
    internal override void Delete(ProcessInfo info)
    {
        if (OriginalExpr.HighlightExpression.ParentObj is ExpressionContainer container)
            ProcessCommand(new DocumentRemoveFromContainer(OriginalExpr.HighlightExpression, container), info);

        ProcessCommand(new DocumentDeletePositionedContent(OriginalExpr), info);
    }
    
    /// <summary>
    /// A nested ContentList is unwrapped through its first parameter: that parameter replaces this
    /// expression, and the other parameters are inserted as new content with the same info.
    /// </summary>
    private void ReplaceResult(MathOnlyObj resultExpr, ProcessInfo info)
    {
        if (resultExpr.NameID == NamesRegions.ContentList && resultExpr.ParameterCount > 0)
        {
            ReplaceResult(resultExpr.Parameter(1), info);

            for (int i = 2; i <= resultExpr.ParameterCount; i++)
            {
                InsertDocumentResult(resultExpr.Parameter(i), info);
            }
        }
        else
            ReplaceExpression(resultExpr, info);
    }

    /// <summary>
    /// Nothing happens when the result matches the current expression in both structure and
    /// properties. The special cases below apply only at the root location.
    /// </summary>
    internal override void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo? groupInfo)
    {
        var originalExpr = GetProcessExpr();

        if (!originalExpr.IsSameAs(resultExpr) || !originalExpr.IsPropertiesSameAs(resultExpr, true))
        {
            var processInfo = GetInfo(groupInfo);

            //Special cases: insert/replace the whole expression for this content
            if (resultExpr.NameID == NamesActiveDotRegions.FormattedRegion && location!.Count == 0)
            {
                InsertNewFormattedContent(resultExpr, processInfo);
                Delete(processInfo);

                return;
            }

            // Inside a ContentList container, the first item replaces this expression and the rest
            // go into the same container. Anywhere else, a new list container takes the
            // expression's place.
            if (resultExpr.NameID == NamesActiveDotRegions.ContentList && resultExpr.ParameterCount > 0 && location!.Count == 0)
            {
                //There can be a need to insert or delete selections within a content list
                if (processInfo.ParentContainer != null && processInfo.ParentContainer.ContainerExpr.NameID == NamesRegions.ContentList)
                {
                    ReplaceResult(resultExpr.Parameter(1), processInfo);

                    for (int i = 2; i <= resultExpr.ParameterCount; i++)
                    {
                        InsertDocumentResult(resultExpr.Parameter(i), processInfo);
                    }
                }
                else
                {
                    InsertNewContentListContainer(resultExpr, processInfo);
                    Delete(processInfo);
                }

                return;
            }

            // A DeleteItems result with one parameter deletes this expression; its count is not
            // read.
            if (resultExpr.NameID == NamesActiveDotRegions.DeleteItems && resultExpr.ParameterCount == 1 && location!.Count == 0)
            {
                Delete(processInfo);
                return;
            }

            ReplaceExpression(resultExpr, processInfo);
        }
    }

    internal override IEnumerable<ProcessEntryBase> GetHighlightedEntries()
    {
        if (OriginalExpr.HighlightExpression.HasHighlight())
            yield return this;
    }

    /// <summary>
    /// With a Highlight parameter, the location points at the highlighted part. If no location can
    /// be made, the empty root location is used, so location is never left null here.
    /// </summary>
    private void SetLocation(FunctionParameterType parameterType)
    {
        if (parameterType == FunctionParameterType.Highlight)
        {
            var property = OriginalExpr.HighlightExpression.MathExpr.FindHighlightProperty();
            location = MathLocation.Create(OriginalExpr.HighlightExpression.MathExpr, property);
        }
        
        if (location == null)
            location = new MathLocation();
    }

    /// <summary>
    /// Works like ReplaceExpression, but the target location is passed in and it builds its own
    /// ProcessInfo from groupInfo.
    /// </summary>
    internal override void ReplaceExpressionAtLocation(MathOnlyObj resultExpr, MathLocation location, CommandGroupInfo groupInfo)
    {
        var originalExpr = location.Get(OriginalExpr.HighlightExpression.MathExpr);
        MoveActiveToRoot(resultExpr);

        if (!originalExpr.IsSameAs(resultExpr) || !originalExpr.IsPropertiesSameAs(resultExpr, true))
        {
            // A result with no highlight gets highlight property 1, so the replaced part stays
            // marked for functions that take the highlight.
            if (!resultExpr.HasHighlight() && functionInfo.ParameterType == FunctionParameterType.Highlight)
                resultExpr.SetHighlightProperty(1);

            var replaceInfo = new ExpressionReplacement(OriginalExpr, resultExpr, location);

            // An edit mode equal to the content's current one is reset to 0, and the replacement
            // then leaves the edit mode as it is.
            if (replaceInfo.NewEditMode != 0 && replaceInfo.NewEditMode == OriginalExpr.EditMode)
                replaceInfo.NewEditMode = 0;

            var cmd = OriginalExpr.GetReplaceExprCommand(replaceInfo);
            cmd.SetHasChanged = functionInfo.SetHasChanged;

            var info = GetInfo(groupInfo);
            ProcessCommand(cmd, info);
        }
    }

    /// <summary>
    /// The SymTimer measures the whole replacement, including the case where nothing changes.
    /// </summary>
    private void ReplaceExpression(MathOnlyObj resultExpr, ProcessInfo info)
    {
        var timer = SymTimer.Start("ProcessResultExpression");

        if(location == null)
            location = new MathLocation();

        var originalExpr = location.Get(OriginalExpr.HighlightExpression.MathExpr);
        MoveActiveToRoot(resultExpr);

        if (!originalExpr.IsSameAs(resultExpr) || !originalExpr.IsPropertiesSameAs(resultExpr, true))
        {
            if (!resultExpr.HasHighlight() && functionInfo.ParameterType == FunctionParameterType.Highlight)
                resultExpr.SetHighlightProperty(1);
            
            var replaceInfo = new ExpressionReplacement(OriginalExpr, resultExpr, location);

            if (replaceInfo.NewEditMode != 0 && replaceInfo.NewEditMode == OriginalExpr.EditMode)
                replaceInfo.NewEditMode = 0;

            var cmd = OriginalExpr.GetReplaceExprCommand(replaceInfo);
            cmd.SetHasChanged = functionInfo.SetHasChanged;

            ProcessCommand(cmd, info);
        }
        timer.Stop();
    }

    internal override ExpressionContainer? GetParentContainer()
    {
        return OriginalExpr.HighlightExpression.ParentObj as ExpressionContainer;
    }

    /// <summary>
    /// Returns -1 when the expression is not inside a container.
    /// </summary>
    internal override int GetParentContainerIndex()
    {
        var container = GetParentContainer();

        if (container == null)
            return -1;

        return container.IndexOf(OriginalExpr.HighlightExpression);
    }
}
