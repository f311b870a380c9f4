/*
 * Turns the content a user has highlighted into a tree of process entries that a command function
 * can work on, and supplies the shared helpers those entries use to write results back. The static
 * builders pick an entry per content item: one expression becomes a ProcessExpressionEntry, and
 * several become a list entry holding child entries. A caller reads the function input with
 * GetProcessExpr and hands the function's result to ProcessResult, which subclasses route into
 * replace, insert or delete commands. Those commands go through ProcessCommand, which reads and
 * then clears the NewUndoGroup flag on the shared ProcessInfo.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public abstract class ProcessEntryBase
    {
        /// <summary>
        /// Settings of the function being run; subclasses read its parameter type, error list,
        /// function name and SetHasChanged flag from it.
        /// </summary>
        protected readonly CommandFunctionInfo functionInfo;

        #region Builders

        /// <summary>
        /// Wraps a single expression in a ProcessExpressionEntry; any other content type throws an
        /// Exception.
        /// </summary>
        internal static ProcessEntryBase BuildEntry(
            PositionedContent content, CommandFunctionInfo functionInfo)
        {
            if (content is MathExpressionContent exprContent)
            {
                return new ProcessExpressionEntry(exprContent, functionInfo);
            }
            else
            {
                throw new Exception("Invalid content type");
            }
        }

        /// <summary>
        /// Picks the document-side entry type: an ExpressionContainerContent whose container is a
        /// formatted region holding exactly one item gets a ProcessFormattedRegionEntry, any other
        /// container a ProcessContentListEntryDocument, a plain expression a
        /// ProcessExpressionEntryDocument; anything else throws.
        /// </summary>
        internal static ProcessEntryDocumentBase BuildEntryDocument(
            PositionedContent content, CommandFunctionInfo functionInfo)
        {
            if (content is ExpressionContainerContent containerContent)
            {
                if (containerContent.ExprContainer.ContainerExpr.NameID == NamesRegions.FormattedRegion &&
                    containerContent.ExprContainer.Count == 1)
                {
                    return new ProcessFormattedRegionEntry(containerContent, functionInfo);
                }
                else
                {
                    return new ProcessContentListEntryDocument(containerContent, functionInfo);
                }
            }
            else if (content is MathExpressionContent exprContent)
            {
                return new ProcessExpressionEntryDocument(exprContent, functionInfo);
            }
            else
            {
                throw new Exception("Invalid content type");
            }
        }

        #region BuildExpressionListEntry

        /// <summary>
        /// Each highlighted item is reduced to an expression, skipped if an entry built earlier
        /// already contains it, and otherwise expanded by BuildExpressionListItem, which may pull
        /// in sibling expressions. One resulting entry is returned as is, several are wrapped in a
        /// ProcessItemListEntry in highlight order, and none gives null.
        /// </summary>
        internal static ProcessEntryBase BuildExpressionListEntry(
            EditableContentBase moduleContent, CommandFunctionInfo functionInfo)
        {
            List<ProcessEntryBase> entries = new List<ProcessEntryBase>();

            foreach (ContentBase highlightedItem in moduleContent.GetHighlightedItems())
            {
                bool itemContained = false;
                MathExpressionContent exprContent = GetHighlightedExpression(highlightedItem);
                if (exprContent != null)
                {
                    foreach (ProcessEntryBase entry in entries)
                    {
                        // The duplicate check matters because one highlighted item can expand into
                        // a list covering its siblings, and a later highlighted sibling found in
                        // that list then gets no entry of its own.
                        if (entry.Contains(exprContent))
                        {
                            itemContained = true;
                            break;
                        }
                    }

                    if (!itemContained)
                    {
                        ProcessEntryBase listItem = BuildExpressionListItem(
                            exprContent, moduleContent, functionInfo);
                        if (listItem != null)
                        {
                            entries.Add(listItem);
                        }
                    }
                }
            }

            if (entries.Count == 1)
            {
                return entries[0];
            }
            else if (entries.Count > 0)
            {
                ProcessItemListEntry entry = new ProcessItemListEntry(functionInfo);
                foreach (ProcessEntryBase e in entries)
                {
                    entry.AddEntry(e);
                }
                return entry;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// For a unit test item the highlighted expression is preferred over a highlighted actual
        /// result; other content, or a test item with neither part highlighted, gives null.
        /// </summary>
        private static MathExpressionContent GetHighlightedExpression(ContentBase content)
        {
            if (content is MathExpressionContent exprContent)
            {
                return exprContent;
            }
            else if (content is UnitTestItemContent itemContent)
            {
                if (itemContent.Expression.HasHighlight())
                {
                    return itemContent.Expression;
                }
                else if (itemContent.ActualResult.HasHighlight())
                {
                    return itemContent.ActualResult;
                }
            }
            return null;
        }

        /// <summary>
        /// Decides how much content one highlighted expression brings in. In a unit test module an
        /// actual result stays on its own, while any other expression brings in every
        /// non-actual-result expression of the module as one content list. In an object module a
        /// type expression stays alone, while a property or clause brings in all properties or all
        /// clauses of its item. Everything else falls through to a single entry.
        /// </summary>
        private static ProcessEntryBase BuildExpressionListItem(MathExpressionContent exprContent,
            EditableContentBase moduleContent, CommandFunctionInfo functionInfo)
        {
            if (moduleContent is UnitTestContent)
            {
                if (exprContent is UnitTestActualResult)
                {
                    return BuildEntry(exprContent, functionInfo);
                }
                else
                {
                    ProcessContentListEntry listEntry = new ProcessContentListEntry(functionInfo);
                    foreach (ContentBase c in moduleContent.GetContentList())
                    {
                        if (c is MathExpressionContent e && !(c is UnitTestActualResult))
                        {
                            listEntry.AddEntry(BuildEntry(e, functionInfo));
                        }
                    }
                    // An empty list would give the function nothing to work on, so null is
                    // returned and BuildExpressionListEntry drops it.
                    if (listEntry.Count > 0)
                    {
                        return listEntry;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else if (moduleContent is ObjectModuleContent)
            {
                if (exprContent.ParentContent is ObjectModuleItemContent itemParent)
                {
                    if (exprContent is MathTypeExpressionContent)
                    {
                        return BuildEntry(exprContent, functionInfo);
                    }
                    else if (itemParent.Properties.FirstOrDefault(item => item.Content == exprContent) != null)
                    {
                        return BuildObjectDefinitionContentList(
                            itemParent.Properties.Select(item => item.Content).Cast<MathExpressionContent>(), functionInfo);
                    }
                    else if (itemParent.Clauses.FirstOrDefault(item => item.Content == exprContent) != null)
                    {
                        return BuildObjectDefinitionContentList(
                            itemParent.Clauses.Select(item => item.Content).Cast<MathExpressionContent>(), functionInfo);
                    }
                }
            }
            return BuildEntry(exprContent, functionInfo);
        }

        /// <summary>
        /// Wraps each expression in its own entry inside a content list, in the order given; an
        /// empty sequence gives an empty list rather than null.
        /// </summary>
        private static ProcessContentListEntry BuildObjectDefinitionContentList(
            IEnumerable<MathExpressionContent> exprList,
            CommandFunctionInfo functionInfo)
        {
            ProcessContentListEntry listEntry = new ProcessContentListEntry(functionInfo);
            foreach (MathExpressionContent exprContent in exprList)
            {
                listEntry.AddEntry(BuildEntry(exprContent, functionInfo));
            }
            return listEntry;
        }

        #endregion

        #region BuildExpressionListEntryDocument

        /// <summary>
        /// Document-side counterpart of BuildExpressionListEntry: each top-level content gets one
        /// entry from BuildEntryDocument, which throws on unsupported types, null entries are
        /// dropped, and the result is the single entry, an item list of several, or null when none
        /// remain.
        /// </summary>
        internal static ProcessEntryDocumentBase BuildExpressionListEntryDocument(
            IEnumerable<PositionedContent> topEntries, CommandFunctionInfo functionInfo)
        {
            #region Create entries

            List<ProcessEntryDocumentBase> entries = new List<ProcessEntryDocumentBase>();

            foreach (PositionedContent content in topEntries)
            {
                ProcessEntryDocumentBase entry = BuildEntryDocument(content, functionInfo);
                if (entry != null)
                {
                    entries.Add(entry);
                }
            }

            #endregion

            #region Return entry structure

            if (entries.Count == 1)
            {
                return entries[0];
            }
            else if (entries.Count > 1)
            {
                ProcessItemListEntryDocument entry = new ProcessItemListEntryDocument(functionInfo);
                foreach (ProcessEntryDocumentBase e in entries)
                {
                    entry.AddEntry(e);
                }
                return entry;
            }
            else
            {
                return null;
            }

            #endregion
        }
        #endregion

        #endregion

        #region Constructor

        internal ProcessEntryBase(CommandFunctionInfo functionInfo)
        {
            this.functionInfo = functionInfo;
        }

        #endregion

        #region Interface

        /// <summary>
        /// Nearest editable module the entry belongs to, or null.
        /// </summary>
        internal abstract EditableContentBase GetModule();

        /// <summary>
        /// Reference test used by the builders to skip content an entry already covers.
        /// </summary>
        internal abstract bool Contains(MathExpressionContent exprContent);

        /// <summary>
        /// Inserts result content for the entry; the base does nothing, so list entries ignore
        /// inserts routed to them.
        /// </summary>
        internal virtual void InsertResult(MathOnlyObj resultExpr, ProcessInfo processInfo) { }

        internal abstract MathExpressionContent GetFirstContent();

        /// <summary>
        /// Builds the expression handed to the command function as its input.
        /// </summary>
        internal abstract MathOnlyObj GetProcessExpr();

        /// <summary>
        /// Position of the entry's content among its parent's items; the base reports 0.
        /// </summary>
        internal virtual int GetParentIndex() => 0;

        /// <summary>
        /// Applies a function result back to the document as replace, insert or delete commands.
        /// </summary>
        internal abstract void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo groupInfo);

        internal abstract void Delete(ProcessInfo info);

        #endregion

        #region Processing

        /// <summary>
        /// Sends a command carrying the pending undo-group flag and then clears the flag, so of
        /// several commands sharing one ProcessInfo only the first is sent with NewUndoGroup set.
        /// </summary>
        protected static void ProcessCommand(IActionCommand command, ProcessInfo info)
        {
            command.NewUndoGroup = info.NewUndoGroup;
            info.ProcessContent.ProcessCommand(command);
            info.NewUndoGroup = false;
        }

        /// <summary>
        /// Anything that is not an integer counts as 0, so a malformed Items or DeleteItems count
        /// skips or deletes nothing.
        /// </summary>
        protected static int GetEntryCount(MathOnlyObj countExpr)
        {
            if (MathCommon.GetInteger(countExpr) is int count)
            {
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Default process info is built from the module; ProcessExpressionEntry overrides it to
        /// build the info from its own expression.
        /// </summary>
        protected virtual ProcessInfo GetInfo(CommandGroupInfo groupInfo)
        {
            return new ProcessInfo(GetModule(), groupInfo);
        }

        #endregion

        #region Collapse lists

        /// <summary>
        /// Shortens a ContentList or ItemList when the list object itself carries no highlight
        /// property: highlighted parameters and their direct neighbours are kept, and each run of
        /// other parameters is replaced by an Items object holding the run's length. A list with
        /// its own highlight property, or any other expression, is returned unchanged.
        /// </summary>
        protected static MathOnlyObj CollapseLists(MathOnlyObj expr)
        {
            if (expr.NameID == NamesActiveDotRegions.ContentList ||
                expr.NameID == NamesActiveDotRegions.ItemList)
            {
                if (!expr.HasHighlightProperty())
                {
                    MathOnlyObj newList = new MathOnlyObj(expr.NameID);
                    foreach (IProperty prop in expr.Properties.Items)
                    {
                        newList.Properties.Add(prop.CloneMe());
                    }

                    List<bool> paramHighlights = new List<bool>();
                    for (int i = 0; i < expr.Count(); i++)
                    {
                        if (expr.Parameter(i + 1).HasHighlight())
                        {
                            paramHighlights.Add(true);
                        }
                        else
                        {
                            paramHighlights.Add(false);
                        }
                    }

                    // A parameter is kept when it or a neighbour is highlighted; e.g. six
                    // parameters with only the third highlighted give keep flags F T T T F F.
                    List<bool> paramPreserved = new List<bool>();
                    for (int i = 0; i < expr.Count(); i++)
                    {
                        if (paramHighlights[i])
                        {
                            paramPreserved.Add(true);
                        }
                        else if (i + 1 < expr.Count() && paramHighlights[i + 1])
                        {
                            paramPreserved.Add(true);
                        }
                        else if (i - 1 >= 0 && paramHighlights[i - 1])
                        {
                            paramPreserved.Add(true);
                        }
                        else
                        {
                            paramPreserved.Add(false);
                        }
                    }

                    // itemCount counts the current run of dropped parameters; the run is written
                    // as Items(n) just before the next kept parameter, so the six-parameter
                    // example becomes Items(1), p2, p3, p4 and, after the loop, Items(2).
                    int itemCount = 0;
                    for (int i = 0; i < expr.Count(); i++)
                    {
                        if (paramPreserved[i])
                        {
                            if (itemCount > 0)
                            {
                                MathOnlyObj item = new MathOnlyObj(NamesActiveDotRegions.Items)
                                    { MathCommon.NewNumber(itemCount) };
                                newList.Add(item);
                                itemCount = 0;
                            }
                            newList.Add(expr.Parameter(i + 1));
                        }
                        else
                        {
                            itemCount++;
                        }
                    }

                    // Writes out a run of dropped parameters that reaches the end of the list.
                    if (itemCount > 0)
                    {
                        MathOnlyObj item = new MathOnlyObj(NamesActiveDotRegions.Items)
                            { MathCommon.NewNumber(itemCount) };
                        newList.Add(item);
                    }

                    return newList;
                }
            }

            return expr;
        }

        #endregion 

        #region Show list correction

        /// <summary>
        /// Finds every ShowList call with two parameters and every ShowListCommand call with three,
        /// walking the tree depth first in parameter order; a match is yielded whole and its own
        /// parameters are not searched further.
        /// </summary>
        protected static IEnumerable<MathOnlyObj> GetShowListLocations(MathOnlyObj expr)
        {
            if (expr.NameID == NamesActiveDotCode.ShowList && expr.ParameterCount == 2)
            {
                yield return expr;
            }
            else if (expr.NameID == NamesActiveDotCode.ShowListCommand && expr.ParameterCount == 3)
            {
                yield return expr;
            }
            else
            {
                foreach (MathOnlyObj e in expr)
                {
                    foreach (MathOnlyObj a in GetShowListLocations(e))
                    {
                        yield return a;
                    }
                }
            }
        }

        /// <summary>
        /// A function may return a bare InsertItem, DeleteItems or Items instead of a full list;
        /// wrapping it in a list named objectNameId lets the list path treat it as a one-element
        /// list, e.g. a bare Items(3) counts for three children.
        /// </summary>
        protected static MathOnlyObj CorrectResultExpr(MathOnlyObj resultExpr, int objectNameId)
        {
            //Handle group content
            if (resultExpr.NameID == NamesActiveDotRegions.InsertItem ||
                resultExpr.NameID == NamesActiveDotRegions.DeleteItems ||
                resultExpr.NameID == NamesActiveDotRegions.Items)
            {
                return new MathOnlyObj(objectNameId) { resultExpr };
            }
            else
            {
                return resultExpr;
            }
        }

        /// <summary>
        /// Renames in place, at every level of the tree, each name that lives in an active
        /// namespace to its root-namespace name.
        /// </summary>
        protected static void MoveActiveToRoot(MathOnlyObj resultExpr)
        {
            if (MathOnlyObj.IsActiveNamespace(MathCommon.NameList.GetNamespaceName(resultExpr.NameID)))
            {
                resultExpr.Rename(MathCommon.RootNameID(resultExpr.NameID));
            }

            foreach (MathOnlyObj parameter in resultExpr)
            {
                MoveActiveToRoot(parameter);
            }
        }

        #endregion

        /// <summary>
        /// Only ProcessExpressionEntry overrides this and the next hook; list entries keep the
        /// empty bodies.
        /// </summary>
        virtual internal void SetHighlightLocation(FunctionParameterType parameterType) { }

        virtual internal void ReplaceExpressionAtLocation(
            MathOnlyObj resultExpr, MathLocation location, CommandGroupInfo groupInfo) { }

        /// <summary>
        /// Returns a locator for autocomplete, or null when the entry has none.
        /// </summary>
        internal abstract ILocator GetAutocompleteLocator();

        /// <summary>
        /// Yields the single-expression entries whose content is highlighted, with lists flattened.
        /// </summary>
        internal abstract IEnumerable<ProcessEntryBase> GetHighlightedEntries();
    }
}
