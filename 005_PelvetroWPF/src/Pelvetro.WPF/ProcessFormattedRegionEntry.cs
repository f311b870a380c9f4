/*
 * Lets command processing treat a formatted region as a single entry that wraps a child entry. The
 * region itself is an expression container that is not drawn, and the child entry is built from
 * the container's first element. Position, module and autocomplete queries answer for the
 * container, while content, highlight and lookup queries go to the child. GetProcessExpr packs the
 * container's formatting and the child's expression into one FormattedRegion expression.
 * ProcessResult either updates the formatting in place and passes the inner result on to the
 * child, or inserts the result and deletes the whole region.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Collections.Generic;

namespace Pelvetro.WPF
{
  // A FormattedRegionEntry is not visible in the document, but its child is.
  internal class ProcessFormattedRegionEntry : ProcessEntryDocumentBase
  {
    /// <summary>
    /// Entry for the container's first element; most queries on this region are passed on to it.
    /// </summary>
    private readonly ProcessEntryDocumentBase childEntry;
    private readonly ExpressionContainerContent containerContent;

    /// <summary>
    /// Position and OriginalObject report the invisible container, not the child, so placement is
    /// based on the region itself.
    /// </summary>
    internal override double AbsX { get { return containerContent.ExprContainer.AbsX; } }

    internal override double AbsY { get { return containerContent.ExprContainer.AbsY; } }

    internal override PositionedPaintObj OriginalObject { get { return containerContent.ExprContainer; } }

    public ProcessFormattedRegionEntry(ExpressionContainerContent containerContent, CommandFunctionInfo functionInfo) : base(functionInfo)
    {
      this.containerContent = containerContent;
      // Only index 0 of the container gets an entry, so the container needs at least one item and
      // ParentContent must be an EditableContentBase, or this line throws.
      var positionedContent = (containerContent.ParentContent as EditableContentBase).GetPositionedContent(containerContent.ExprContainer[0]);
      childEntry = ProcessEntryBase.BuildEntryDocument(positionedContent, functionInfo);
    }

    internal override EditableContentBase GetModule() 
    {
      return containerContent.ParentContent as EditableContentBase; 
    }

    internal override ILocator GetAutocompleteLocator()
    {
      // Without a highlight on the container content there is no autocomplete locator, and callers
      // get null.
      if (!containerContent.HasHighlight()) { return null; }
      ILocator locator = new ContainerLocator(containerContent, GetModule());
      return locator;
    }

    internal override MathExpressionContent GetFirstContent() { return childEntry.GetFirstContent(); }
    internal override bool Contains(MathExpressionContent exprContent) { return childEntry.Contains(exprContent); }

    internal override void Delete(ProcessInfo info)
    {
      // Steps run in order: detach from the enclosing container if there is one (the remove
      // command stores the index for undo), then delete the child, then remove the positioned
      // content.
      if (containerContent.ExprContainer.ParentObj is ExpressionContainer parentContainer)
      {
        ProcessCommand(new DocumentRemoveFromContainer(containerContent.ExprContainer, parentContainer), info);
      }
      childEntry.Delete(info);
      ProcessCommand(new DocumentDeletePositionedContent(containerContent), info);
    }
    internal override void SetHighlightLocation(FunctionParameterType parameterType) { childEntry.SetHighlightLocation(parameterType); }

    internal override MathOnlyObj GetProcessExpr()
    {
      // For example, the result is FormattedRegion(formatting, childExpr).
      MathOnlyObj processExpr = new MathOnlyObj(NamesActiveDotRegions.FormattedRegion)
      {
        // containerContent.ExprContainer.Formatting is a SymInteger which is not active and has no highlight.
        containerContent.ExprContainer.Formatting.GetProcessExpr(),
        childEntry.GetProcessExpr()
      };
      if (containerContent.ExprContainer.IsHighlighted())
      {
        processExpr.SetHighlightProperty(HighlightProperty.DefaultHighlight);
      }
      return processExpr;
    }

    // Is the expression a valid format type?
    // We are not currently worrying about the values of the parameters.
    private static bool IsValidFormat (MathOnlyObj formatExpr)
    {
      // Only the parameter count is checked: BulletFormat needs 1, NumberedFormat 2 and
      // MarginFormat 4. Any other name or count, such as BulletFormat with 2, returns false.
      if (formatExpr.NameID == NamesRegions.BulletFormat && formatExpr.ParameterCount == 1)
      {
        return true;
      }
      if (formatExpr.NameID == NamesRegions.NumberedFormat && formatExpr.ParameterCount == 2)
      {
        return true;
      }
      if (formatExpr.NameID == NamesRegions.MarginFormat && formatExpr.ParameterCount == 4)
      {
        return true;
      }
      return false;
    }

    internal override void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
    {
      // When SetHasChanged is false, the result is ignored and the region is left unchanged.
      if (functionInfo.SetHasChanged)
      {
        ProcessInfo info = GetInfo(groupInfo);
        if (CanReplaceResult (resultExpr))
        {
          ReplaceFormattedRegion(resultExpr, info);
          return;
        }
        InsertAndDelete(resultExpr, info);
      }
    }

    private bool CanReplaceResult (MathOnlyObj resultExpr)
    {
      if (resultExpr.NameID == NamesActiveDotRegions.FormattedRegion)
      {
        if (resultExpr.ParameterCount == 2)
        {
          return true;
        }
        // A FormattedRegion with the wrong parameter count records this error, returns false and
        // then falls through to InsertAndDelete.
        string name =  MathCommon.NameList.GetName(functionInfo.FunctionNameId);
        functionInfo.ErrorMessage.AddError("The FormattedRegion returned by the function " + name + " must have two parameters");
      }
      return false;
    }

    private void ReplaceFormattedRegion(MathOnlyObj resultExpr, ProcessInfo info)
    {
      // Parameter 1 holds the formatting and parameter 2 holds the child's new expression.
      MathOnlyObj newFormattingExpr = resultExpr.Parameter(1);
      MathOnlyObj newChildExpr = resultExpr.Parameter(2);
      // Only change the formatting if the new result has a valid format type.
      if (IsValidFormat (newFormattingExpr))
      {
        // If the format is not valid, neither the container nor the child is touched. Otherwise
        // the container is updated first, and then the child processes its own part.
        var newContainerExpr = new MathOnlyObj(resultExpr);
        // Replacing the root expression in the container, so remove all the formatting parameters.
        // This is essentially expecting formatting values to change, but not newly added formatting aspects.
        newContainerExpr.ToDataNamespace(functionInfo.Comparer);
        newContainerExpr.Clear();
        ProcessCommand(new DocumentUpdateContainer(containerContent, newContainerExpr, newFormattingExpr), info);
        childEntry.ProcessResult(newChildExpr, info.GroupInfo);
      }
    }

    private void InsertAndDelete (MathOnlyObj resultExpr, ProcessInfo info)
    {
      // If the result is a ShowList or ShowListCommand, do not replace this
      // ProcessEntry. Instead, let the children be processed.
      if (resultExpr.NameID != NamesActiveDotCode.ShowList && resultExpr.NameID != NamesActiveDotCode.ShowListCommand)
      {
        // The result is inserted while this region is still in place, and only then does Delete
        // remove the container, the child and the positioned content.
        InsertDocumentResult(resultExpr, info);
        Delete(info);
      }
    }

    internal override ExpressionContainer GetParentContainer() { return containerContent.ExprContainer.ParentObj as ExpressionContainer; }
    internal override int GetParentContainerIndex()
    {
      ExpressionContainer container = GetParentContainer();
      // Returns -1 when there is no enclosing container, the same value DocumentAddToContainer
      // treats as "append at end".
      if (container == null) return -1;

      return container.IndexOf(containerContent.ExprContainer);
    }

    // This ProcessEntry is not highlighted, but its children may be.
    internal override IEnumerable<ProcessEntryBase> GetHighlightedEntries ()
    {
      foreach (ProcessEntryBase entry in childEntry.GetHighlightedEntries())
      {
        yield return entry;
      }
    }
  }
}
