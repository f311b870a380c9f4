/*
 * Treats a formatted region as a single entry when a command function runs on it. It holds the
 * region's container and one child entry built from the container's first element. GetProcessExpr
 * sends the function a FormattedRegion made of the container's formatting plus the child's
 * expression, and ProcessResult applies what comes back. If the result is a two-parameter
 * FormattedRegion with a recognised format, the container is updated in place and the second
 * parameter goes on to the child entry. Any other accepted result, except a ShowList form, is
 * inserted before the region and the region is deleted.
 */
using System.Collections.Generic;

namespace Zenlavik.WPF
{
    class ProcessFormattedRegionEntry : ProcessEntryDocumentBase
    {
        /// <summary>
        /// Wraps only element 0 of the container, so GetFirstContent, Contains,
        /// SetHighlightLocation and the highlight queries see only that element.
        /// </summary>
        private readonly ProcessEntryDocumentBase childEntry; 
        private readonly ExpressionContainerContent containerContent;

        internal override double AbsX
        {
            get {
                return containerContent.ExprContainer.AbsX; 
            }
        }

        internal override double AbsY
        {
            get {
                return containerContent.ExprContainer.AbsY; 
            }
        }

        internal override PositionedPaintObj OriginalObject
        {
            get {
                return containerContent.ExprContainer; 
            }
        }

        public ProcessFormattedRegionEntry(ExpressionContainerContent containerContent, DataController.CommandFunctionInfo functionInfo) 
            : base(functionInfo)
        {
            this.containerContent = containerContent; 

            // Requires ParentContent to be an EditableContentBase and the container to hold at
            // least one element.
            EditableContentBase parent = containerContent.ParentContent as EditableContentBase;
            PositionedContent childContent = parent.GetPositionedContent(containerContent.ExprContainer[0]);
            childEntry = BuildEntryDocument(childContent, functionInfo);
        }

        internal override EditableContentBase GetModule()
        {
            return containerContent.ParentContent as EditableContentBase;
        }

        internal override ILocator GetAutocompleteLocator()
        {
            // Only a highlighted region supplies a locator. ProcessItemListEntryDocument takes the
            // first non-null locator among its entries, so a highlighted region inside a list can
            // provide it.
            if (!containerContent.HasHighlight())
                return null;

            ILocator locator = new ContainerLocator(containerContent, GetModule());
            return locator;
        }

        internal override MathExpressionContent GetFirstContent()
        {
            return childEntry.GetFirstContent();
        }

        internal override bool Contains(MathExpressionContent exprContent)
        {
            return childEntry.Contains(exprContent); 
        }

        /// <summary>
        /// The order of steps is fixed: the container is detached from its parent container when it
        /// has one, then the child entry deletes its own content, and finally the container's
        /// positioned content is deleted. All of these commands share the same info.
        /// </summary>
        internal override void Delete(ProcessInfo info)
        {
            ExpressionContainer parentContainer = containerContent.ExprContainer.ParentObj as ExpressionContainer;

            if (parentContainer != null)
                ProcessCommand(new DocumentRemoveFromContainer(containerContent.ExprContainer, parentContainer), info);

            childEntry.Delete(info);

            ProcessCommand(new DocumentDeletePositionedContent(containerContent), info);
        }

        internal override void SetHighlightLocation(DataController.FunctionParameterType parameterType)
        {
            childEntry.SetHighlightLocation(parameterType);
        }

        internal override Engine.MathOnlyObj GetProcessExpr()
        {
            // Parameter 1 is the formatting expression and parameter 2 is the child's expression.
            // ReplaceFormattedRegion reads a result back from the same two positions.
            Engine.MathOnlyObj processExpr = new Engine.MathOnlyObj(Engine.NamesActiveDotRegions.FormattedRegion)
            {
                containerContent.ExprContainer.Formatting.GetProcessExpr(),
                childEntry.GetProcessExpr()
            };

            // The highlight property is added only when the region container itself is
            // highlighted, not when only its child is.
            if (containerContent.ExprContainer.IsHighlighted())
                processExpr.SetHighlightProperty(1);                

            return processExpr; 
        }

        /// <summary>
        /// Accepts only a BulletFormat with 1 parameter, a NumberedFormat with 2 or a MarginFormat
        /// with 4. For example, a NumberedFormat with 3 parameters is rejected, and
        /// ReplaceFormattedRegion then changes nothing.
        /// </summary>
        private bool IsValidFormat(Engine.MathOnlyObj formatExpr)
        {
            if(formatExpr.NameID == NamesRegions.BulletFormat && formatExpr.ParameterCount == 1)
            {
                return true; 
            }
            else if(formatExpr.NameID == NamesRegions.NumberedFormat && formatExpr.ParameterCount == 2)
            {
                return true; 
            }
            else if (formatExpr.NameID == NamesRegions.MarginFormat && formatExpr.ParameterCount == 4)
            {
                return true;
            }

            return false; 
        }

        internal override void ProcessResult(Engine.MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
        {
            ProcessInfo info = GetInfo(groupInfo);
                       
            if (CanReplaceResult(resultExpr))
                ReplaceFormattedRegion(resultExpr, info);
            else
                InsertAndDelete(resultExpr, info);
        }

        private bool CanReplaceResult(Engine.MathOnlyObj resultExpr)
        {
            // A FormattedRegion with any other parameter count records an error and returns false,
            // so ProcessResult then takes the InsertAndDelete path.
            if(resultExpr.NameID == Engine.NamesActiveDotRegions.FormattedRegion)
            {
                if (resultExpr.ParameterCount == 2)
                    return true;

                string functionName = MathCommon.NameList.GetName(functionInfo.FunctionNameId);

                functionInfo.ErrorMessage.AddError("The FormattedRegion returned by the function " + functionName
                                                    + " must have two parameters");
                
            }

            return false; 
        }

        private void ReplaceFormattedRegion(Engine.MathOnlyObj resultExpr, ProcessInfo info)
        {
            Engine.MathOnlyObj formatExpr = resultExpr.Parameter(1);
            Engine.MathOnlyObj childExpr = resultExpr.Parameter(2);

            if (IsValidFormat(formatExpr))
            {
                // Works on a copy of the whole result, moved into the data namespace with the
                // function's comparer. The update command receives this copy together with the
                // format expression.
                Engine.MathOnlyObj updatedExpr = new Engine.MathOnlyObj(resultExpr);
                updatedExpr.ToDataNamespace(functionInfo.Comparer);
                updatedExpr.Clear();  // Make sure this expr has no highlight...

                DocumentUpdateContainer updateContainer = new DocumentUpdateContainer(containerContent, updatedExpr, formatExpr);
                ProcessCommand(updateContainer, info);

                // The child entry applies parameter 2 itself, using the same group info.
                childEntry.ProcessResult(childExpr, info.GroupInfo);
            }
        }

        private void InsertAndDelete(Engine.MathOnlyObj resultExpr, ProcessInfo info)
        {
            // Insert Results Before, and Delete the Current Item...            
            if (resultExpr.NameID != Engine.NamesActiveDotCode.ShowList && resultExpr.NameID != Engine.NamesActiveDotCode.ShowListCommand)
            {
                // Reached for any name other than ShowList or ShowListCommand. The result is
                // inserted first, and only then is the region deleted.
                InsertDocumentResult(resultExpr, info);
                Delete(info);
            }
        }

        internal override ExpressionContainer GetParentContainer()
        {
            return containerContent.ExprContainer.ParentObj as ExpressionContainer;
        }

        /// <summary>
        /// Returns -1 when there is no parent container, the same value
        /// ProcessItemListEntryDocument always returns for a top-level list.
        /// </summary>
        internal override int GetParentContainerIndex()
        {
            ExpressionContainer parentContainer = GetParentContainer();

            if (parentContainer == null)
                return -1;

            return parentContainer.IndexOf(containerContent.ExprContainer);
        }

        /// <summary>
        /// Yields only the highlighted entries of the child; the region adds none of its own.
        /// </summary>
        internal override IEnumerable<ProcessEntryBase> GetHighlightedEntries()
        {
            foreach (ProcessEntryBase entry in childEntry.GetHighlightedEntries())
                yield return entry;
        }
    }
}
