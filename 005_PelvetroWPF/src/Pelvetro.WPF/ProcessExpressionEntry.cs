/*
 * Represents one expression in the document during a command function run: it supplies the
 * highlighted part of the expression as input and writes the function's result back. The result
 * decides the path: a non-empty ContentList is inserted item by item at ProcessInfo.ParentIndex
 * and the original is then deleted, DeleteItems removes the original, and anything else replaces
 * the highlighted part through a DocumentReplaceExpression command. Inserting and deleting depend
 * on where the expression lives, as a unit test item, an object clause or an object property, and
 * each insert advances ParentIndex so a run of inserts keeps its order.
 */
using System;
using System.Collections.Generic;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    internal class ProcessExpressionEntry : ProcessEntryBase
    {
        /// <summary>
        /// Only the constructors set this.
        /// </summary>
        public MathExpressionContent OriginalExpr { get; private set; }

        #region Internal fields

        /// <summary>
        /// Where the processed sub-expression sits inside
        /// OriginalExpr.HighlightExpression.MathExpr; read by GetProcessExpr and ReplaceExpression.
        /// </summary>
        private MathLocation highlightLocation;

        #endregion

        #region Constructor

        /// <summary>
        /// Derives the location from the function's parameter type.
        /// </summary>
        public ProcessExpressionEntry(
            MathExpressionContent originalExpr, CommandFunctionInfo functionInfo) : base(functionInfo)
        {
            OriginalExpr = originalExpr;
            SetHighlightLocation(functionInfo.ParameterType);
        }

        /// <summary>
        /// Takes a location already worked out by the caller instead of deriving it.
        /// </summary>
        public ProcessExpressionEntry(MathExpressionContent originalExpr,
            MathLocation highlightLocation, CommandFunctionInfo functionInfo) : base(functionInfo)
        {
            OriginalExpr = originalExpr;
            this.highlightLocation = highlightLocation;
        }

        #endregion

        #region Processing

        internal override EditableContentBase GetModule()
        {
            // Starts at the parent, not the expression itself, and climbs to the first editable
            // module; null if there is none.
            for (ContentBase c = OriginalExpr.ParentContent; c != null; c = c.ParentContent)
            {
                if (c is EditableContentBase module)
                {
                    return module;
                }
            }
            return null;
        }

        internal override ILocator GetAutocompleteLocator()
        {
            // Autocomplete is offered only when a sub-expression is set; its path within the
            // highlight expression becomes the locator's location.
            if (OriginalExpr.SubExpr != null)
            {
                MathLocation location = MathLocation.Create(OriginalExpr.HighlightExpression.MathExpr,
                    OriginalExpr.SubExpr.MathExpr);
                return new ExpressionLocator(OriginalExpr, location, GetModule());
            }
            return null;
        }

        protected override ProcessInfo GetInfo(CommandGroupInfo groupInfo)
        {
            // Builds the process info from this expression rather than from its module as the base
            // does.
            return new ProcessInfo(OriginalExpr, groupInfo);
        }

        internal override MathExpressionContent GetFirstContent()
        {
            return OriginalExpr;
        }

        /// <summary>
        /// Reference equality: only this exact content object counts.
        /// </summary>
        internal override bool Contains(MathExpressionContent exprContent)
        {
            return exprContent == OriginalExpr;
        }

        internal override MathOnlyObj GetProcessExpr()
        {
            // The function's input is a new MathOnlyObj built from the part of the highlight
            // expression at highlightLocation.
            return new MathOnlyObj(highlightLocation.Get(OriginalExpr.HighlightExpression.MathExpr));
        }

        #region Delete

        /// <summary>
        /// In a unit test module the whole test item is deleted; in an object module a clause or
        /// property is removed from its item. An expression in an object module that is neither
        /// clause nor property deletes the module itself, and in any other case nothing happens.
        /// </summary>
        internal override void Delete(ProcessInfo info)
        {
            EditableContentBase module = GetModule();
            if (module is UnitTestContent)
            {
                if (OriginalExpr.ParentContent is UnitTestItemContent itemContent)
                {
                    ProcessCommand(new DeleteUnitTest(itemContent), info);
                    return;
                }
            }
            else if (module is ObjectModuleContent)
            {
                if (OriginalExpr is ObjectClauseContent defClauseContent)
                {
                    ObjectModuleItemContent objectModuleItem =
                        OriginalExpr.ParentContent as ObjectModuleItemContent;
                    ProcessCommand(new ObjectModuleItemRemoveClause(
                        defClauseContent, objectModuleItem), info);
                    return;
                }
                else if (OriginalExpr is MathPropertyContent propContent)
                {
                    ObjectModuleItemContent objModuleItem =
                        OriginalExpr.ParentContent as ObjectModuleItemContent;
                    ProcessCommand(new ObjectModuleItemRemoveProperty(propContent, objModuleItem),
                        info);
                    return;
                }
                // This call goes to the module directly rather than through ProcessCommand, so it
                // does not carry or clear the undo-group flag.
                module.Delete();
            }
        }

        #endregion

        #region GetParentIndex

        /// <summary>
        /// Returns the test's item index, or the position of the clause's or property's view model
        /// in the matching list of its object item; 0 in every other case.
        /// </summary>
        internal override int GetParentIndex()
        {
            if (OriginalExpr.ParentContent is UnitTestItemContent itemContent)
            {
                if (itemContent.ParentContent is UnitTestContent unitTestContent)
                {
                    return unitTestContent.GetItemIndex(itemContent);
                }
            }
            else if (OriginalExpr.ParentContent is ObjectModuleItemContent objDefContent)
            {
                if (OriginalExpr is ObjectClauseContent defClauseContent)
                {
                    return objDefContent.Clauses.IndexOf(defClauseContent.ViewModel as MathExpressionViewModel);
                }
                else if (OriginalExpr is MathPropertyContent)
                {
                    return objDefContent.Properties.IndexOf(
                        (OriginalExpr as MathPropertyContent).ViewModel as MathExpressionViewModel);
                }
            }
            return 0;
        }

        #endregion

        #region InsertResult

        /// <summary>
        /// Only the last inserted content is flagged to be brought into view, and nothing is
        /// flagged when the last part inserted nothing.
        /// </summary>
        internal override void InsertResult(MathOnlyObj resultExpr, ProcessInfo processInfo)
        {
            MathExpressionContent insertedContent = null;
            if (resultExpr.NameID == NamesActiveDotRegions.ContentList & resultExpr.ParameterCount > 0)
            {
                foreach (MathOnlyObj expr in resultExpr)
                {
                    insertedContent = InsertItem(expr, processInfo);
                }
            }
            else
            {
                insertedContent = InsertItem(resultExpr, processInfo);
            }

            if (insertedContent != null)
            {
                insertedContent.BringIntoViewFlag = true;
            }
        }

        /// <summary>
        /// Returns the new content or null. DeleteItems parts insert nothing. A unit test item
        /// parent is checked first, then clause, then property; an expression elsewhere inserts
        /// nothing.
        /// </summary>
        private MathExpressionContent InsertItem(MathOnlyObj expr, ProcessInfo processInfo)
        {
            if (expr.NameID == NamesActiveDotRegions.DeleteItems)
            {
                return null;
            }

            #region Unit test insert

            if (OriginalExpr.ParentContent is UnitTestItemContent itemContent)
            {
                if (itemContent.ParentContent is UnitTestContent unitTestContent)
                {
                    return InsertUnitTest(expr, processInfo, unitTestContent);
                }
            }

            #endregion
            #region Object clause insert

            if (OriginalExpr is ObjectClauseContent)
            {
                return InsertClause(expr, processInfo);
            }

            #endregion
            #region Object property insert

            if (OriginalExpr is MathPropertyContent)
            {
                return InsertObjectDefProperty(expr, processInfo);
            }

            #endregion

            return null;
        }

        /// <summary>
        /// Inserts a new property built from expr into the same object item at ParentIndex.
        /// </summary>
        private MathPropertyContent InsertObjectDefProperty(MathOnlyObj expr, ProcessInfo processInfo)
        {
            ObjectModuleItemContent moduleItemContent =
                OriginalExpr.ParentContent as ObjectModuleItemContent;
            MathPropertyContent propertyContent = new MathPropertyContent(
                new ObjectProperty(expr), moduleItemContent);
            ProcessCommand(new ObjectModuleItemInsertProperty(propertyContent,
                processInfo.ParentIndex, moduleItemContent) { NewUndoGroup = processInfo.NewUndoGroup },
                processInfo);
            // Clearing the flag and bumping ParentIndex chains inserts: starting from ParentIndex
            // 2, inserting three properties places them at 2, 3 and 4 and leaves the index at 5.
            processInfo.NewUndoGroup = false;
            processInfo.ParentIndex++;
            return propertyContent;
        }

        /// <summary>
        /// Same pattern as the property insert, for clauses.
        /// </summary>
        private ObjectClauseContent InsertClause(MathOnlyObj expr, ProcessInfo processInfo)
        {
            ObjectModuleItemContent moduleItemContent =
                OriginalExpr.ParentContent as ObjectModuleItemContent;
            ObjectClauseContent clauseContent = new ObjectClauseContent(new ObjectClause(expr),
                moduleItemContent);
            // A NewClause result is passed to the insert command as null content, and null is
            // returned so nothing is brought into view for it.
            if (expr.NameID == NamesCore.NewClause)
            {
                clauseContent = null;
            }

            ProcessCommand(new ObjectModuleItemInsertClause(clauseContent,
                processInfo.ParentIndex, moduleItemContent) { NewUndoGroup = processInfo.NewUndoGroup },
                processInfo);
            processInfo.NewUndoGroup = false;
            processInfo.ParentIndex++;
            return clauseContent;
        }

        /// <summary>
        /// Wraps expr in a new unit test item inserted into the test at ParentIndex; the item's
        /// expression content is returned as the inserted content.
        /// </summary>
        private static UnitTestExpressionContent InsertUnitTest(
            MathOnlyObj expr, ProcessInfo processInfo, UnitTestContent unitTestContent)
        {
            UnitTestItemContent itemContent = new UnitTestItemContent(
                new UnitTestInfo(expr), unitTestContent);
            ProcessCommand(new InsertUnitTest(itemContent,
                processInfo.ParentIndex, unitTestContent)
            { NewUndoGroup = processInfo.NewUndoGroup }, processInfo);
            processInfo.NewUndoGroup = false;
            processInfo.ParentIndex++;
            return itemContent.Expression;
        }

        #endregion

        #region ProcessResult

        /// <summary>
        /// A non-empty ContentList replaces this expression by several items, inserting first and
        /// then deleting the original with the same info; a one-parameter DeleteItems only deletes;
        /// anything else replaces the highlighted part.
        /// </summary>
        internal override void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
        {
            ProcessInfo info = GetInfo(groupInfo);
            if (resultExpr.NameID == NamesActiveDotRegions.ContentList && resultExpr.ParameterCount > 0)
            {
                InsertResult(resultExpr, info);
                Delete(info);
            }
            else if (resultExpr.NameID == NamesActiveDotRegions.DeleteItems && resultExpr.ParameterCount == 1)
            {
                Delete(info);
            }
            else
            {
                ReplaceExpression(resultExpr, info);
            }
        }

        /// <summary>
        /// With a highlight parameter type the location points at the highlight property found in
        /// the highlight expression; otherwise it is a default-constructed MathLocation.
        /// </summary>
        internal override void SetHighlightLocation(FunctionParameterType parameterType)
        {
            if (parameterType == FunctionParameterType.HighlightExpression)
            {
                MathOnlyObj highlightProp =
                    OriginalExpr.HighlightExpression.MathExpr.FindHighlightProperty();
                highlightLocation = MathLocation.Create(OriginalExpr.HighlightExpression.MathExpr, highlightProp);
            }
            else
            {
                highlightLocation = new MathLocation();
            }
        }

        /// <summary>
        /// A command is sent only when the result differs from the highlighted part in structure or
        /// in properties, so an unchanged result leaves the document as it is.
        /// </summary>
        private void ReplaceExpression(MathOnlyObj resultExpr, ProcessInfo info)
        {
            EditableContentBase module = GetModule();

            MathOnlyObj originalHighlightExpr = highlightLocation.Get(
                OriginalExpr.HighlightExpression.MathExpr);
            // Renaming happens before the comparison, so both the comparison and the replacement
            // see root names.
            MoveActiveToRoot(resultExpr);

            if (!originalHighlightExpr.IsSameAs(resultExpr) ||
                !originalHighlightExpr.IsPropertiesSameAs(resultExpr, true))
            {
                // If the result has no highlight while the function takes the highlight expression
                // as its parameter, a highlight property is put back on the result.
                if (!resultExpr.HasHighlight() &&
                    functionInfo.ParameterType == FunctionParameterType.HighlightExpression)
                {
                    resultExpr.SetHighlightProperty(1);
                }

                ExpressionReplacement replacement = new ExpressionReplacement(OriginalExpr,
                    resultExpr, highlightLocation);
                // A replacement that would keep the same non-text edit mode the expression already
                // has is switched to Text instead.
                if (replacement.NewEditMode != EditType.Text && replacement.NewEditMode == OriginalExpr.EditMode)
                {
                    replacement.NewEditMode = EditType.Text;
                }

                DocumentReplaceExpression replaceExprCommand =
                    OriginalExpr.GetReplaceExprCommand(replacement);
                // Whether the document is marked changed follows the function's setting, and an
                // autocomplete list that is open stays shown after the replacement.
                replaceExprCommand.SetHasChanged = functionInfo.SetHasChanged;
                if (module != null && module.AutoComplete.IsOpen)
                {
                    replaceExprCommand.ShowsAutocomplete = AutocompleteSetting.Show;
                }
                ProcessCommand(replaceExprCommand, info);
            }
        }

        /// <summary>
        /// Same steps as ReplaceExpression, but at a location supplied by the caller instead of
        /// highlightLocation, with the process info built here from groupInfo only when a command
        /// is sent.
        /// </summary>
        internal override void ReplaceExpressionAtLocation(
            MathOnlyObj resultExpr, MathLocation location, CommandGroupInfo groupInfo)
        {
            EditableContentBase module = GetModule();

            MathOnlyObj originalHighlightExpr = location.Get(
                OriginalExpr.HighlightExpression.MathExpr);
            MoveActiveToRoot(resultExpr);

            if (!originalHighlightExpr.IsSameAs(resultExpr) ||
                !originalHighlightExpr.IsPropertiesSameAs(resultExpr, true))
            {
                if (!resultExpr.HasHighlight() &&
                    functionInfo.ParameterType == FunctionParameterType.HighlightExpression)
                {
                    resultExpr.SetHighlightProperty(1);
                }

                ExpressionReplacement replacement = new ExpressionReplacement(
                    OriginalExpr, resultExpr, location);
                if (replacement.NewEditMode != EditType.Text && replacement.NewEditMode == OriginalExpr.EditMode)
                {
                    replacement.NewEditMode = EditType.Text;
                }

                DocumentReplaceExpression replaceExprCommand =
                    OriginalExpr.GetReplaceExprCommand(replacement);
                replaceExprCommand.SetHasChanged = functionInfo.SetHasChanged;
                if (module != null && module.AutoComplete.IsOpen)
                {
                    replaceExprCommand.ShowsAutocomplete = AutocompleteSetting.Show;
                }
                ProcessInfo info = GetInfo(groupInfo);
                ProcessCommand(replaceExprCommand, info);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Yields this entry once if its highlight expression has a highlight, otherwise nothing.
        /// </summary>
        internal override IEnumerable<ProcessEntryBase> GetHighlightedEntries()
        {
            if (OriginalExpr.HighlightExpression.HasHighlight())
            {
                yield return this;
            }
        }
    }
}
