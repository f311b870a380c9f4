/*
 * Wraps highlighted editor content (math expressions inside unit-test modules, object modules and
 * other modules) in entry objects that a command function works on. Each entry hands out its input
 * through GetProcessExpr and takes the function's output back through ProcessResult, which turns
 * it into undoable replace, insert or delete commands. The static builders choose the shape: one
 * expression entry, a content list of sibling expressions, or an item list over separate
 * highlighted items. A ProcessInfo carries the pending NewUndoGroup flag and a ParentIndex through
 * successive commands. List entries map the parameters of a result onto their child entries by
 * position, using Items, DeleteItems and InsertItem markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
    {
    /// <summary>
    /// Base of every process entry: the abstract members give the contract a command function
    /// relies on, and the statics build the right entry tree from the current highlight.
    /// </summary>
    public abstract class ProcessEntryBase
        {
        internal abstract EditableContentBase GetModule();
        internal abstract bool Contains(MathExpressionContent exprContent);
        internal abstract MathExpressionContent GetFirstContent();
        internal abstract MathOnlyObj GetProcessExpr();
        internal abstract void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo groupInfo);
        internal abstract void Delete(ProcessInfo info);
        internal abstract ILocator GetAutocompleteLocator();
        internal abstract IEnumerable<ProcessEntryBase> GetHighlightedEntries();

        /// <summary>
        /// Only MathExpressionContent can become a plain entry; any other content type throws.
        /// </summary>
        internal static ProcessEntryBase BuildEntry(PositionedContent content, CommandFunctionInfo functionInfo)
            {
            if(content is MathExpressionContent exprContent)
                return new ProcessExpressionEntry(exprContent, functionInfo);

            throw new Exception("Invalid content type");
            }
        /// <summary>
        /// A container whose expression is a FormattedRegion holding exactly one item gets the
        /// formatted-region entry, any other container a content-list document, and a math
        /// expression an expression document; every other content type throws
        /// NotImplementedException.
        /// </summary>
        internal static ProcessEntryDocumentBase BuildEntryDocument(PositionedContent content, CommandFunctionInfo functionInfo)
            {
            if(content is ExpressionContainerContent containerContent)
                {
                if(containerContent.ExprContainer.ContainerExpr.NameID == NamesRegions.FormattedRegion && containerContent.ExprContainer.Count == 1)
                    return new ProcessFormattedRegionEntry(containerContent, functionInfo);
                return new ProcessContentListEntryDocument(containerContent, functionInfo);
                }

            if(content is MathExpressionContent exprContent)
                return new ProcessExpressionEntryDocument(exprContent, functionInfo);

            throw new NotImplementedException();
            }

        /// <summary>
        /// Builds one entry per distinct highlighted expression in the module. It returns that
        /// entry alone when there is one, wraps several in a ProcessItemListEntry, and returns null
        /// when nothing qualifies.
        /// </summary>
        internal static ProcessEntryBase? BuildExpressionListEntry(EditableContentBase moduleContent, CommandFunctionInfo functionInfo)
            {
            List<ProcessEntryBase> entryList = new List<ProcessEntryBase>();
            foreach(ContentBase contentItem in moduleContent.GetHighlightedItems())
                {
                bool isDuplicate = false;

                // Highlighted items that yield no expression (null from GetHighlightedExpression)
                // are skipped entirely.
                if(GetHighlightedExpression(contentItem) is MathExpressionContent exprContent)
                    {
                    // An expression already covered by an earlier entry is skipped. For example, a
                    // content list built for the first highlighted property of an object item also
                    // contains its sibling properties, so those are not added twice.
                    foreach(ProcessEntryBase entry in entryList)
                        {
                        if(entry.Contains(exprContent))
                            {
                            isDuplicate = true;
                            break;
                            }
                        }
                    if(!isDuplicate)
                        {
                        // BuildExpressionListItem returns null for a unit-test module with no
                        // eligible expressions, hence the check.
                        var listEntry = BuildExpressionListItem(exprContent, moduleContent, functionInfo);

                        if(listEntry != null)
                            entryList.Add(listEntry);
                        }
                    }
                }
            if(entryList.Count == 1)
                return entryList[0];
            if(entryList.Count > 0)
                {
                ProcessItemListEntry listEntry = new ProcessItemListEntry(functionInfo);
                foreach(ProcessEntryBase item in entryList)
                    {
                    listEntry.AddEntry(item);
                    }
                return listEntry;
                }
            return null;
            }
        /// <summary>
        /// Picks the expression to process from one highlighted item. A unit-test item's expression
        /// part wins over its actual-result part when both carry a highlight, and anything else
        /// gives null.
        /// </summary>
        private static MathExpressionContent? GetHighlightedExpression(ContentBase content)
            {
            if(content is MathExpressionContent mathExprContent)
                return mathExprContent;
            if(content is UnitTestItemContent utContent)
                {
                if(utContent.Expression.HasHighlight())
                    return utContent.Expression;
                if(utContent.ActualResult.HasHighlight())
                    return utContent.ActualResult;
                }
            return null;
            }
        /// <summary>
        /// Widens a single expression to the group it belongs to. In a unit-test module an actual
        /// result stays alone, while any other expression becomes a list of every math expression
        /// in the module's content list except actual results (null if there are none). In an
        /// object module a type expression stays alone, while a property or clause becomes a list
        /// of all properties or all clauses of its item. Everything else becomes a single entry.
        /// </summary>
        private static ProcessEntryBase BuildExpressionListItem(MathExpressionContent exprContent, EditableContentBase moduleContent, CommandFunctionInfo functionInfo)
            {
            if(moduleContent is UnitTestContent)
                {
                if(exprContent is UnitTestActualResult)
                    return BuildEntry(exprContent, functionInfo);
                ProcessContentListEntry listEntry = new ProcessContentListEntry(functionInfo);
                foreach(ContentBase contentItem in moduleContent.GetContentList())
                    {
                    if(contentItem is MathExpressionContent mathExprontent && !(contentItem is UnitTestActualResult))
                        {
                        listEntry.AddEntry(BuildEntry(mathExprontent, functionInfo));
                        }
                    }
                if(listEntry.Count <= 0)
                    return null;
                return listEntry;
                }
            else if(moduleContent is ObjectModuleContent)
                {
                if(exprContent.ParentContent is ObjectModuleItemContent module)
                    {
                    if(exprContent is MathTypeExpressionContent)
                        return BuildEntry(exprContent, functionInfo);
                    // Membership is found by comparing each property's Content with the expression
                    // by reference.
                    if(module.Properties.FirstOrDefault(item => item.Content == exprContent) != null)
                        return BuildObjectDefinitionContentList(module.Properties.Select(item => item.Content).Cast<MathExpressionContent>(), functionInfo);
                    if(module.Clauses.FirstOrDefault(item => item.Content == exprContent) != null)
                        return BuildObjectDefinitionContentList(module.Clauses.Select(item => item.Content).Cast<MathExpressionContent>(), functionInfo);
                    }
                }

            return BuildEntry(exprContent, functionInfo);
            }
        /// <summary>
        /// Keeps the given order, so parameter positions in the list expression match the order of
        /// properties or clauses.
        /// </summary>
        private static ProcessEntryBase BuildObjectDefinitionContentList(IEnumerable<MathExpressionContent> exprList, CommandFunctionInfo functionInfo)
            {
            ProcessContentListEntry listEntry = new ProcessContentListEntry(functionInfo);
            foreach(MathExpressionContent contentItem in exprList)
                {
                listEntry.AddEntry(BuildEntry(contentItem, functionInfo));
                }
            return listEntry;
            }
        /// <summary>
        /// Builds a document entry for every top-level content. It returns a single one directly,
        /// wraps several in a ProcessItemListEntry, and returns null for an empty input.
        /// </summary>
        internal static ProcessEntryDocumentBase BuildExpressionListEntryDocument(IEnumerable<PositionedContent> topEntries, CommandFunctionInfo functionInfo)
            {
            List<ProcessEntryDocumentBase> entryList = new List<ProcessEntryDocumentBase>();
            foreach(PositionedContent entry in topEntries)
                {
                entryList.Add(BuildEntryDocument(entry, functionInfo));
                }
            if(entryList.Count == 1)
                return entryList[0];
            if(entryList.Count > 1)
                {
                ProcessItemListEntryDocument listEntry = new ProcessItemListEntryDocument(functionInfo);
                foreach(ProcessEntryDocumentBase item in entryList)
                    {
                    listEntry.AddEntry(item);
                    }
                return listEntry;
                }
            return null;
            }

        /// <summary>
        /// Shared by every entry built for one function call; it supplies the parameter type, the
        /// SetHasChanged setting and the error sink.
        /// </summary>
        protected readonly CommandFunctionInfo functionInfo;

        internal ProcessEntryBase(CommandFunctionInfo functionInfo)
            {
            this.functionInfo = functionInfo;
            }

        /// <summary>
        /// Default does nothing; expression entries override it to insert new items next to
        /// themselves.
        /// </summary>
        internal virtual void InsertResult(MathOnlyObj resultExpr, ProcessInfo processInfo)
            {
            }
        /// <summary>
        /// Default position 0 for entries that have no index within a parent.
        /// </summary>
        internal virtual int GetParentIndex()
            {
            return 0;
            }

        /// <summary>
        /// Copies the pending undo-group flag onto the command and then clears it. Within one
        /// ProcessInfo only the first command opens a new undo group, and the later ones join it.
        /// </summary>
        protected void ProcessCommand(IActionCommand command, ProcessInfo info)
            {
            command.NewUndoGroup = info.NewUndoGroup;
            info.ProcessContent.ProcessCommand(command);
            info.NewUndoGroup = false;
            }
        /// <summary>
        /// Turns a count expression into an int; any value that is not an integer counts as 0.
        /// </summary>
        protected int GetEntryCount(MathOnlyObj countExpr)
            {
            int? count = MathCommon.GetInteger(countExpr);
            if(count.HasValue)
                return count.Value;
            else
                return 0;
            }
        /// <summary>
        /// The base version targets the module; expression entries override it to target their own
        /// expression.
        /// </summary>
        protected virtual ProcessInfo GetInfo(CommandGroupInfo groupInfo)
            {
            return new ProcessInfo(GetModule(), groupInfo);
            }
        /// <summary>
        /// Shortens a ContentList or ItemList that has no highlight property of its own. Each
        /// highlighted parameter and its direct neighbours are kept, and each run of other
        /// parameters becomes one Items(n) marker. Example with six parameters where only the third
        /// is highlighted: the result is Items(1), p2, p3, p4, Items(2). A list carrying a
        /// highlight property, or any other expression, is returned unchanged.
        /// </summary>
        protected MathOnlyObj CollapseLists(MathOnlyObj expr)
            {
            if(expr.NameID == NamesActiveDotRegions.ContentList || expr.NameID == NamesActiveDotRegions.ItemList)
                {
                if(!expr.HasHighlightProperty())
                    {
                    // The new node keeps the list's name and cloned properties; only the
                    // parameters are rebuilt.
                    MathOnlyObj newExpr = new MathOnlyObj(expr.NameID);
                    foreach(IProperty property in expr.Properties.Items)
                        {
                        newExpr.Properties.Add(property.CloneMe());
                        }
                    List<bool> hasHighlights = new List<bool>();
                    for(int i = 0; i < expr.Count(); i++)
                        {
                        // Parameter is 1-based, so index i maps to Parameter(i + 1).
                        if(expr.Parameter(i + 1).HasHighlight())
                            hasHighlights.Add(true);
                        else
                            hasHighlights.Add(false);
                        }
                    // A parameter is kept if it or the one before or after it is highlighted; the
                    // bounds checks stop the neighbour test at both ends.
                    List<bool> hasNeighbourHighlight = new List<bool>();
                    for(int i = 0; i < expr.Count(); i++)
                        {
                        if(hasHighlights[i])
                            hasNeighbourHighlight.Add(true);
                        else if(i + 1 < expr.Count() && hasHighlights[i + 1])
                            hasNeighbourHighlight.Add(true);
                        else if(i - 1 >= 0 && hasHighlights[i - 1])
                            hasNeighbourHighlight.Add(true);
                        else
                            hasNeighbourHighlight.Add(false);
                        }
                    int nEmptyParams = 0;
                    for(int i = 0; i < expr.Count(); i++)
                        {
                        if(hasNeighbourHighlight[i])
                            {
                            // Flushes the pending run of skipped parameters as Items(n) before the
                            // next kept parameter, so positions can still be counted from the
                            // markers.
                            if(nEmptyParams > 0)
                                {
                                MathOnlyObj countItems = new MathOnlyObj(NamesActiveDotRegions.Items, MathCommon.NewNumber(nEmptyParams));
                                newExpr.Add(countItems);
                                nEmptyParams = 0;
                                }
                            newExpr.Add(expr.Parameter(i + 1));
                            }
                        else
                            nEmptyParams++;
                        }
                    // A run of skipped parameters at the end of the list is flushed here as well.
                    if(nEmptyParams > 0)
                        {
                        MathOnlyObj countItems = new MathOnlyObj(NamesActiveDotRegions.Items, MathCommon.NewNumber(nEmptyParams));
                        newExpr.Add(countItems);
                        }

                    return newExpr;
                    }
                }
            return expr;
            }
        /// <summary>
        /// Depth-first, lazy search for ShowList nodes with two parameters or ShowListCommand nodes
        /// with three. A matching node is yielded without searching its own children.
        /// </summary>
        protected IEnumerable<MathOnlyObj> GetShowListLocations(MathOnlyObj expr)
            {
            if(expr.NameID == NamesActiveDotCode.ShowList && expr.ParameterCount == 2)
                {
                yield return expr;
                }
            else if(expr.NameID == NamesActiveDotCode.ShowListCommand && expr.ParameterCount == 3)
                {
                yield return expr;
                }
            else
                {
                foreach(MathOnlyObj subExpr in expr)
                    {
                    foreach(MathOnlyObj result in GetShowListLocations(subExpr))
                        {
                        yield return result;
                        }
                    }
                }
            }
        /// <summary>
        /// A bare InsertItem, DeleteItems or Items result is wrapped in a one-parameter node of the
        /// list's kind. For example, DeleteItems(2) returned for a content list becomes
        /// ContentList(DeleteItems(2)) and is then checked and mapped like any list result.
        /// </summary>
        protected MathOnlyObj CorrectResultExpr(MathOnlyObj resultExpr, int objectNameId)
            {
            if(resultExpr.NameID == NamesActiveDotRegions.InsertItem ||
                resultExpr.NameID == NamesActiveDotRegions.DeleteItems ||
                resultExpr.NameID == NamesActiveDotRegions.Items)
                {
                return new MathOnlyObj(objectNameId) { resultExpr };
                }
            return resultExpr;
            }
        /// <summary>
        /// Recursively renames, in place, every node whose name lies in an active namespace to its
        /// root-namespace name. It runs before comparing the result with the current expression.
        /// </summary>
        protected void MoveActiveToRoot(MathOnlyObj resultExpr)
            {
            if(MathOnlyObj.IsActiveNamespace(MathCommon.NameList.GetNamespaceName(resultExpr.NameID)))
                resultExpr.Rename(MathCommon.RootNameID(resultExpr.NameID));
            foreach(MathOnlyObj subExpr in resultExpr)
                {
                MoveActiveToRoot(subExpr);
                }
            }

        /// <summary>
        /// Default does nothing; only expression entries keep a highlight location.
        /// </summary>
        internal virtual void SetHighlightLocation(FunctionParameterType parameterType)
            {
            }

        /// <summary>
        /// Default does nothing; only expression entries can replace at an explicit location.
        /// </summary>
        internal virtual void ReplaceExpressionAtLocation(MathOnlyObj resultExpr, MathLocation location, CommandGroupInfo groupInfo)
            {
            }
        }
    /// <summary>
    /// Entry for one math expression. highlightLocation marks the part of its highlight expression
    /// that the function receives and that a plain result replaces.
    /// </summary>
    class ProcessExpressionEntry : ProcessEntryBase
        {
        public MathExpressionContent OriginalExpr { get; private set; }
        private MathLocation highlightLocation;

        /// <summary>
        /// Derives the location from the function's parameter type.
        /// </summary>
        public ProcessExpressionEntry(MathExpressionContent originalExpr, CommandFunctionInfo functionInfo)
        : base(functionInfo)
            {
            this.OriginalExpr = originalExpr;
            SetHighlightLocation(functionInfo.ParameterType);
            }
        /// <summary>
        /// Uses the location given by the caller instead of deriving it from the highlight.
        /// </summary>
        public ProcessExpressionEntry(MathExpressionContent originalExpr, MathLocation highlightLocation, CommandFunctionInfo functionInfo)
        : base(functionInfo)
            {
            this.OriginalExpr = originalExpr;
            this.highlightLocation = highlightLocation;
            }
        /// <summary>
        /// Walks up the parent chain to the nearest editable content, which is the module; null if
        /// the chain ends without one.
        /// </summary>
        internal override EditableContentBase GetModule()
            {
            ContentBase content = OriginalExpr.ParentContent;
            while(content != null)
                {
                if(content is EditableContentBase module)
                    return module;
                content = content.ParentContent;
                }
            return null;
            }
        /// <summary>
        /// Locates the sub-expression inside the highlight expression for autocomplete; null when
        /// there is no sub-expression.
        /// </summary>
        internal override ILocator GetAutocompleteLocator()
            {
            if(OriginalExpr.SubExpr != null)
                {
                MathLocation location = MathLocation.Create(OriginalExpr.HighlightExpression.MathExpr, OriginalExpr.SubExpr.MathExpr);
                return new ExpressionLocator(OriginalExpr, location, GetModule());
                }
            return null;
            }
        /// <summary>
        /// Commands from this entry are issued against the expression itself rather than the
        /// module.
        /// </summary>
        protected override ProcessInfo GetInfo(CommandGroupInfo groupInfo)
            {
            return new ProcessInfo(OriginalExpr, groupInfo);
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
        /// Returns a new MathOnlyObj built from the part found at highlightLocation.
        /// </summary>
        internal override MathOnlyObj GetProcessExpr()
            {
            return new MathOnlyObj(highlightLocation.Get(OriginalExpr.HighlightExpression.MathExpr));
            }
        /// <summary>
        /// In a unit-test module the whole unit-test item holding the expression is deleted. In an
        /// object module a clause or property is removed from its item, and any other expression
        /// there deletes the module itself. Other modules are left untouched.
        /// </summary>
        internal override void Delete(ProcessInfo info)
            {
            EditableContentBase module = GetModule();
            if(module is UnitTestContent)
                {
                if(OriginalExpr.ParentContent is UnitTestItemContent unitTestContent)
                    ProcessCommand(new DeleteUnitTest(unitTestContent), info);
                }
            else if(module is ObjectModuleContent moduleContent)
                {
                if(OriginalExpr is ObjectClauseContent clauseContent)
                    {
                    ObjectModuleItemContent objModuleItem = OriginalExpr.ParentContent as ObjectModuleItemContent;
                    ProcessCommand(new ObjectModuleItemRemoveClause(clauseContent, objModuleItem), info);
                    }
                else if(OriginalExpr is MathPropertyContent propertyContent)
                    {
                    ObjectModuleItemContent objModuleItem = OriginalExpr.ParentContent as ObjectModuleItemContent;
                    ProcessCommand(new ObjectModuleItemRemoveProperty(propertyContent, objModuleItem), info);
                    }
                else
                    module.Delete();
                }
            }
        /// <summary>
        /// Position of this expression's unit-test item within its module, or of the clause or
        /// property within its object item (looked up through its view model); 0 otherwise.
        /// </summary>
        internal override int GetParentIndex()
            {
            if(OriginalExpr.ParentContent is UnitTestItemContent unitTestContent)
                {
                if(unitTestContent.ParentContent is UnitTestContent module)
                    return module.GetItemIndex(unitTestContent);
                }
            else if(OriginalExpr.ParentContent is ObjectModuleItemContent objModuleContent)
                {
                if(OriginalExpr is ObjectClauseContent clauseContent)
                    return objModuleContent.Clauses.IndexOf(clauseContent.ViewModel as MathExpressionViewModel);
                if(OriginalExpr is MathPropertyContent propertyContent)
                    return objModuleContent.Properties.IndexOf(propertyContent.ViewModel as MathExpressionViewModel);
                }
            return 0;
            }
        /// <summary>
        /// A non-empty ContentList result is inserted item by item, and each insert advances
        /// ParentIndex so the items keep their order. Only the item returned by the last insert
        /// gets BringIntoViewFlag; if that last item was a DeleteItems marker, nothing is flagged.
        /// </summary>
        internal override void InsertResult(MathOnlyObj resultExpr, ProcessInfo processInfo)
            {
            MathExpressionContent? result = null;
            if(resultExpr.NameID == NamesActiveDotRegions.ContentList && resultExpr.ParameterCount > 0)
                {
                foreach(MathOnlyObj item in resultExpr)
                    {
                    result = InsertItem(item, processInfo);
                    }
                }
            else
                result = InsertItem(resultExpr, processInfo);

            if(result != null)
                result.BringIntoViewFlag = true;
            }
        /// <summary>
        /// DeleteItems markers insert nothing. A new item is created of the same kind as this
        /// expression (unit test, clause or property); any other kind inserts nothing and returns
        /// null.
        /// </summary>
        private MathExpressionContent InsertItem(MathOnlyObj expr, ProcessInfo processInfo)
            {
            if(expr.NameID == NamesActiveDotRegions.DeleteItems)
                return null;

            if(OriginalExpr.ParentContent is UnitTestItemContent unitTestContent)
                {
                if(unitTestContent.ParentContent is UnitTestContent module)
                    return InsertUnitTest(expr, processInfo, module);
                }
            if(OriginalExpr is ObjectClauseContent)
                return InsertClause(expr, processInfo);
            if(OriginalExpr is MathPropertyContent)
                return InsertObjectDefProperty(expr, processInfo);
            return null;
            }
        /// <summary>
        /// Inserts at ParentIndex and then increments it, so the next insert lands after this one.
        /// </summary>
        private MathPropertyContent InsertObjectDefProperty(MathOnlyObj expr, ProcessInfo processInfo)
            {
            ObjectModuleItemContent module = OriginalExpr.ParentContent as ObjectModuleItemContent;
            MathPropertyContent result = new MathPropertyContent(new ObjectProperty(expr), module);
            ObjectModuleItemInsertProperty command = new ObjectModuleItemInsertProperty(result, processInfo.ParentIndex, module) { NewUndoGroup = processInfo.NewUndoGroup };
            ProcessCommand(command, processInfo);
            processInfo.NewUndoGroup = false;
            processInfo.ParentIndex++;
            return result;
            }
        private MathExpressionContent? InsertClause(MathOnlyObj expr, ProcessInfo processInfo)
            {
            ObjectModuleItemContent module = OriginalExpr.ParentContent as ObjectModuleItemContent;
            ObjectClauseContent? result = new ObjectClauseContent(new ObjectClause(expr), module);
            // A NewClause expression yields a null clause, which is still passed to the insert
            // command and returned, so nothing is flagged for bringing into view.
            if(expr.NameID == NamesCore.NewClause)
                result = null;
            ObjectModuleItemInsertClause command = new ObjectModuleItemInsertClause(result, processInfo.ParentIndex, module) { NewUndoGroup = processInfo.NewUndoGroup };
            ProcessCommand(command, processInfo);
            processInfo.NewUndoGroup = false;
            processInfo.ParentIndex++;
            return result;
            }
        /// <summary>
        /// Builds a whole unit-test item from the expression, inserts it at ParentIndex, and
        /// returns its expression part for bringing into view.
        /// </summary>
        private MathExpressionContent InsertUnitTest(MathOnlyObj expr, ProcessInfo processInfo, UnitTestContent unitTestContent)
            {
            UnitTestItemContent newUnitTestItem = new UnitTestItemContent(new UnitTestInfo(expr), unitTestContent);
            ProcessCommand(new InsertUnitTest(newUnitTestItem, processInfo.ParentIndex, unitTestContent) { NewUndoGroup = processInfo.NewUndoGroup }, processInfo);
            processInfo.NewUndoGroup = false;
            processInfo.ParentIndex++;
            return newUnitTestItem.Expression;
            }
        /// <summary>
        /// A non-empty ContentList result is inserted first and then the original expression is
        /// deleted; for example, ContentList(a, b) on a clause adds two clauses in place of the old
        /// one. A DeleteItems with one parameter only deletes, and any other result replaces the
        /// highlighted part.
        /// </summary>
        internal override void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
            {
            ProcessInfo info = GetInfo(groupInfo);
            if(resultExpr.NameID == NamesActiveDotRegions.ContentList && resultExpr.ParameterCount > 0)
                {
                InsertResult(resultExpr, info);
                Delete(info);
                }
            else if(resultExpr.NameID == NamesActiveDotRegions.DeleteItems && resultExpr.ParameterCount == 1)
                {
                Delete(info);
                }
            else
                ReplaceExpression(resultExpr, info);
            }
        /// <summary>
        /// With an Active parameter the location points at the node holding the highlight property;
        /// otherwise it is a default MathLocation.
        /// </summary>
        internal override void SetHighlightLocation(FunctionParameterType parameterType)
            {
            if(parameterType == FunctionParameterType.Active)
                {
                MathOnlyObj highlightExpr = OriginalExpr.HighlightExpression.MathExpr.FindHighlightProperty();
                highlightLocation = MathLocation.Create(OriginalExpr.HighlightExpression.MathExpr, highlightExpr);
                }
            else
                highlightLocation = new MathLocation();
            }
        /// <summary>
        /// Issues a replace command only when the result differs from the current part in structure
        /// or in properties. An Active-parameter result without a highlight gets highlight property
        /// 1. An edit mode equal to the current one is reset to Equals. An open autocomplete stays
        /// shown.
        /// </summary>
        private void ReplaceExpression(MathOnlyObj resultExpr, ProcessInfo info)
            {
            EditableContentBase module = GetModule();

            MathOnlyObj highlightExpr = highlightLocation.Get(OriginalExpr.HighlightExpression.MathExpr);
            MoveActiveToRoot(resultExpr);
            if(!highlightExpr.IsSameAs(resultExpr) || !highlightExpr.IsPropertiesSameAs(resultExpr, true))
                {
                if(!resultExpr.HasHighlight() && functionInfo.ParameterType == FunctionParameterType.Active)
                    resultExpr.SetHighlightProperty(1);

                ExpressionReplacement replacement = new ExpressionReplacement(OriginalExpr, resultExpr, highlightLocation);
                if(replacement.NewEditMode != EditType.Equals && replacement.NewEditMode == OriginalExpr.EditMode)
                    replacement.NewEditMode = EditType.Equals;

                var command = OriginalExpr.GetReplaceExprCommand(replacement);
                command.SetHasChanged = functionInfo.SetHasChanged;
                if(module != null && module.AutoComplete.IsOpen)
                    command.ShowsAutocomplete = AutocompleteSetting.ContinueShowing;

                ProcessCommand(command, info);
                }
            }
        /// <summary>
        /// Same steps as ReplaceExpression but at the caller's location, and with its own
        /// ProcessInfo built from the group info only once a command is actually issued.
        /// </summary>
        internal override void ReplaceExpressionAtLocation(MathOnlyObj resultExpr, MathLocation location, CommandGroupInfo groupInfo)
            {
            EditableContentBase module = GetModule();

            MathOnlyObj highlightExpr = location.Get(OriginalExpr.HighlightExpression.MathExpr);
            MoveActiveToRoot(resultExpr);
            if(!highlightExpr.IsSameAs(resultExpr) || !highlightExpr.IsPropertiesSameAs(resultExpr, true))
                {
                if(!resultExpr.HasHighlight() && functionInfo.ParameterType == FunctionParameterType.Active)
                    resultExpr.SetHighlightProperty(1);

                ExpressionReplacement replacement = new ExpressionReplacement(OriginalExpr, resultExpr, location);
                if(replacement.NewEditMode != EditType.Equals && replacement.NewEditMode == OriginalExpr.EditMode)
                    replacement.NewEditMode = EditType.Equals;

                var command = OriginalExpr.GetReplaceExprCommand(replacement);
                command.SetHasChanged = functionInfo.SetHasChanged;
                if(module != null && module.AutoComplete.IsOpen)
                    command.ShowsAutocomplete = AutocompleteSetting.ContinueShowing;

                ProcessInfo info = GetInfo(groupInfo);

                ProcessCommand(command, info);
                }
            }

        /// <summary>
        /// Yields this entry only while its highlight expression still carries a highlight.
        /// </summary>
        internal override IEnumerable<ProcessEntryBase> GetHighlightedEntries()
            {
            if(OriginalExpr.HighlightExpression.HasHighlight())
                yield return this;
            }
        }
    /// <summary>
    /// Entry made of child entries. objectNameId is the list node name used both to build the
    /// process expression and to recognise a list-shaped result.
    /// </summary>
    abstract class ProcessListEntryBase : ProcessEntryBase
        {
        public int Count => entries.Count;
        protected readonly List<ProcessEntryBase> entries = new List<ProcessEntryBase>();
        protected readonly int objectNameId;

        internal ProcessListEntryBase(CommandFunctionInfo functionInfo, int objectNameId)
            : base(functionInfo)
            {
            this.objectNameId = objectNameId;
            }

        internal void AddEntry(ProcessEntryBase newEntry)
            {
            entries.Add(newEntry);
            }
        /// <summary>
        /// Uses the first child's module; null for an empty list.
        /// </summary>
        internal override EditableContentBase GetModule()
            {
            if(entries.Count <= 0)
                return null;
            return entries[0].GetModule();
            }

        /// <summary>
        /// Children's expressions become parameters of an objectNameId node. An empty list gives
        /// null, a single child gives its expression unwrapped, and several are passed through
        /// CollapseLists.
        /// </summary>
        internal override MathOnlyObj GetProcessExpr()
            {
            MathOnlyObj expr = new MathOnlyObj(objectNameId);
            foreach(ProcessEntryBase entry in entries)
                expr.Add(entry.GetProcessExpr());

            if(expr.ParameterCount == 0)
                return null;
            if(expr.ParameterCount == 1)
                return expr.Parameter(1);
            return CollapseLists(expr);
            }
        /// <summary>
        /// First content of the first child, or null when the list is empty.
        /// </summary>
        internal override MathExpressionContent GetFirstContent()
            {
            return entries.FirstOrDefault()?.GetFirstContent();
            }
        internal override bool Contains(MathExpressionContent exprContent)
            {
            foreach(ProcessEntryBase entry in entries)
                {
                if(entry.Contains(exprContent))
                    return true;
                }
            return false;
            }

        /// <summary>
        /// A list-shaped result for more than one child is mapped onto the children only if its
        /// counted parameters match the number of entries; otherwise an error is reported and
        /// nothing changes. Any other result, or any result for a single child, goes to the first
        /// child as a whole.
        /// </summary>
        internal override void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
            {
            ProcessInfo info = GetInfo(groupInfo);
            resultExpr = CorrectResultExpr(resultExpr, objectNameId);
            if(resultExpr.NameID == objectNameId && entries.Count > 1)
                {
                if(ValidParameterCount(resultExpr))
                    {
                    ReplaceItemList(resultExpr, info);
                    }
                else
                    {
                    string parameterType = MathCommon.NameList.GetName(objectNameId);
                    string functionName = MathCommon.NameList.GetName(functionInfo.FunctionNameId);
                    functionInfo.ErrorMessage.AddError($"The {parameterType} returned by the function {functionName} must represent the same number of parameters as the {parameterType} passed to the function.");
                    }
                }
            else
                ReplaceResult(resultExpr, groupInfo);
            }

        /// <summary>
        /// Items(n) and DeleteItems(n) count n, a non-integer n makes the result invalid,
        /// InsertItem counts 0, and any other parameter counts 1. Example with five entries:
        /// ContentList(Items(2), x, DeleteItems(1), InsertItem(y), z) counts 2+1+1+0+1 = 5 and is
        /// valid.
        /// </summary>
        private bool ValidParameterCount(MathOnlyObj resultExpr)
            {
            int count = 0;
            foreach(MathOnlyObj item in resultExpr)
                {
                if(item.NameID == NamesActiveDotRegions.Items || item.NameID == NamesActiveDotRegions.DeleteItems)
                    {
                    if(item.ParameterCount == 1)
                        {
                        int? itemCount = MathCommon.GetInteger(item.Parameter(1));
                        if(itemCount.HasValue)
                            {
                            count += itemCount.Value;
                            continue;
                            }
                        else
                            return false;
                        }
                    }
                if(item.NameID != NamesActiveDotRegions.InsertItem)
                    count++;
                }
            return count == entries.Count;
            }
        /// <summary>
        /// Every child deletes itself with the same info, so only the first delete opens a new undo
        /// group.
        /// </summary>
        internal override void Delete(ProcessInfo info)
            {
            foreach(ProcessEntryBase entryItem in entries)
                {
                entryItem.Delete(info);
                }
            }
        /// <summary>
        /// Walks the result with a cursor entryNo. Items(n) skips n entries and advances
        /// ParentIndex by n. DeleteItems(n) deletes the next n entries without moving ParentIndex.
        /// InsertItem(e) inserts through the entry at the cursor, clamped to the last one. Any
        /// other parameter is processed by the entry at the cursor, and both counters advance. With
        /// the earlier example, x goes to entry 2, entry 3 is deleted, and y and z both go through
        /// entry 4.
        /// </summary>
        private void ReplaceItemList(MathOnlyObj resultExpr, ProcessInfo info)
            {
            int entryNo = 0;
            foreach(MathOnlyObj i in resultExpr)
                {
                if(i.NameID == NamesActiveDotRegions.Items && i.ParameterCount == 1)
                    {
                    ProcessEntryBase? item = entries[entryNo];
                    int itemCount = GetEntryCount(i.Parameter(1));
                    entryNo += itemCount;
                    info.ParentIndex += itemCount;
                    }
                else if(i.NameID == NamesActiveDotRegions.DeleteItems && i.ParameterCount == 1)
                    {
                    int itemCount = GetEntryCount(i.Parameter(1));
                    for(int index = 0; index < itemCount; index++)
                        {
                        entries[index + entryNo].Delete(info);
                        }
                    entryNo += itemCount;
                    }
                else if(i.NameID == NamesActiveDotRegions.InsertItem && i.ParameterCount == 1)
                    {
                    MathOnlyObj itemExpr = i.Parameter(1);
                    int itemIndex = Math.Min(entryNo, entries.Count - 1);
                    entries[itemIndex].InsertResult(itemExpr, info);
                    }
                else
                    {
                    // The child builds its own ProcessInfo from the group info, so its commands do
                    // not pass through this info's undo flag or ParentIndex.
                    entries[entryNo].ProcessResult(i, info.GroupInfo);
                    entryNo++;
                    info.ParentIndex++;
                    }
                }
            }
        /// <summary>
        /// Hands the whole result to the first child; an empty list does nothing.
        /// </summary>
        private void ReplaceResult(MathOnlyObj resultExpr, CommandGroupInfo info)
            {
            if(entries.Count > 0)
                entries[0].ProcessResult(resultExpr, info);
            }

        /// <summary>
        /// Flattens the children's highlighted entries in child order.
        /// </summary>
        internal override IEnumerable<ProcessEntryBase> GetHighlightedEntries()
            {
            foreach(ProcessEntryBase entryItem in entries)
                {
                foreach(ProcessEntryBase item in entryItem.GetHighlightedEntries())
                    {
                    yield return item;
                    }
                }
            }
        }
    /// <summary>
    /// List entry whose process expression and expected list result are ContentList nodes.
    /// </summary>
    class ProcessContentListEntry : ProcessListEntryBase
        {
        public ProcessContentListEntry(CommandFunctionInfo functionInfo)
        : base(functionInfo, NamesActiveDotRegions.ContentList)
            {
            }
        /// <summary>
        /// Returns the first non-null autocomplete locator among the children, in order; null if
        /// none has one.
        /// </summary>
        internal override ILocator GetAutocompleteLocator()
            {
            foreach(ProcessEntryBase entry in entries)
                {
                ILocator? result = entry.GetAutocompleteLocator();
                if(result != null)
                    return result;
                }
            return null;
            }
        }
    }
