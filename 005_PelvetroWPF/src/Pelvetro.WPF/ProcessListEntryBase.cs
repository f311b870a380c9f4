/*
 * Base for entries that hold several child entries and act on them as one list object named by
 * objectNameId. The function's input is the children's expressions joined into that list and
 * collapsed, and a result of the same list kind is walked element by element, with Items skipping
 * children, DeleteItems deleting them, InsertItem inserting through a child and any other element
 * replacing the next child. One ProcessInfo carries the undo-group flag and ParentIndex across the
 * deletes and inserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    abstract internal class ProcessListEntryBase : ProcessEntryBase
    {
        /// <summary>
        /// Children in list order; result elements are matched to them by position.
        /// </summary>
        protected readonly List<ProcessEntryBase> entries = new List<ProcessEntryBase>();

        public int Count => entries.Count;

        /// <summary>
        /// Name ID of the list object built for the function and expected back from it.
        /// </summary>
        protected readonly int objectNameId;

        internal ProcessListEntryBase(
            CommandFunctionInfo functionInfo, int objectNameId) : base(functionInfo)
        {
            this.objectNameId = objectNameId;
        }

        internal void AddEntry(ProcessEntryBase newEntry)
        {
            entries.Add(newEntry);
        }

        internal override EditableContentBase GetModule()
        {
            if (entries.Count > 0)
            {
                return entries[0].GetModule();
            }
            return null;
        }

        /// <summary>
        /// No children give null and a single child's expression is returned unwrapped, so only
        /// lists of two or more reach CollapseLists.
        /// </summary>
        internal override MathOnlyObj GetProcessExpr()
        {
            MathOnlyObj jointExpr = new MathOnlyObj(objectNameId);
            foreach (ProcessEntryBase entry in entries)
            {
                jointExpr.Add(entry.GetProcessExpr());
            }

            if (jointExpr.ParameterCount == 0)
            {
                return null;
            }
            else if (jointExpr.ParameterCount == 1)
            {
                return jointExpr.Parameter(1);
            }
            else
            {
                return CollapseLists(jointExpr);
            }
        }

        internal override MathExpressionContent GetFirstContent()
        {
            return entries.FirstOrDefault()?.GetFirstContent();
        }

        internal override bool Contains(MathExpressionContent exprContent)
        {
            foreach (ProcessEntryBase entry in entries)
            {
                if (entry.Contains(exprContent))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A list result of the right name, for an entry with several children, must account for
        /// exactly one position per child; otherwise an error is recorded and nothing changes. Any
        /// other result, including every result for a single-child list, goes whole to the first
        /// child.
        /// </summary>
        internal override void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
        {
            ProcessInfo info = GetInfo(groupInfo);
            resultExpr = CorrectResultExpr(resultExpr, objectNameId);
            if (resultExpr.NameID == objectNameId && entries.Count > 1)
            {
                if (ValidParameterCount(resultExpr))
                {
                    ReplaceItemList(resultExpr, info);
                }
                else
                {
                    string listName = MathCommon.NameList.GetName(objectNameId);
                    string functionName = MathCommon.NameList.GetName(functionInfo.FunctionNameId);
                    functionInfo.ErrorMessage.AddError(
                        $"The {listName} returned by the function {functionName} must " +
                        $"represent the same number of parameters as the {listName} " +
                        $"passed to the function.");
                }
            }
            else
            {
                ReplaceResult(resultExpr, groupInfo);
            }
        }

        /// <summary>
        /// Adds the count of each one-parameter Items or DeleteItems, 0 for InsertItem and 1 for
        /// any other element, and compares with the number of children; e.g. for five children,
        /// Items(2), x, DeleteItems(1), InsertItem(y), z sums to 2+1+1+0+1 = 5. A non-integer count
        /// rejects the list.
        /// </summary>
        private bool ValidParameterCount(MathOnlyObj resultExpr)
        {
            int exprCount = 0;

            foreach (MathOnlyObj e in resultExpr)
            {
                if ((e.NameID == NamesActiveDotRegions.Items) ||
                    (e.NameID == NamesActiveDotRegions.DeleteItems))
                {
                    if (e.ParameterCount == 1)
                    {
                        if (MathCommon.GetInteger(e.Parameter(1)) is int i)
                        {
                            exprCount += i;
                            continue;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                if (e.NameID != NamesActiveDotRegions.InsertItem)
                {
                    exprCount++;
                }
            }

            return exprCount == entries.Count;
        }

        /// <summary>
        /// Deletes every child in order with the same info.
        /// </summary>
        internal override void Delete(ProcessInfo info)
        {
            foreach (ProcessEntryBase entry in entries)
            {
                entry.Delete(info);
            }
        }

        #region Replace item list

        /// <summary>
        /// i is the next child to match and info.ParentIndex the document position for inserts:
        /// Items(n) advances both by n, DeleteItems(n) deletes n children and advances only i, and
        /// any other element is processed by child i and advances both by one.
        /// </summary>
        private void ReplaceItemList(MathOnlyObj resultExpr, ProcessInfo info)
        {
            int i = 0;
            foreach (MathOnlyObj e in resultExpr)
            {
                if (e.NameID == NamesActiveDotRegions.Items && e.ParameterCount == 1)
                {
                    // Reading entries[i] throws ArgumentOutOfRangeException when an Items run
                    // starts past the last child.
                    _ = entries[i];
                    int entryCount = GetEntryCount(e.Parameter(1));
                    i += entryCount;
                    info.ParentIndex += entryCount;
                }
                else if (e.NameID == NamesActiveDotRegions.DeleteItems && e.ParameterCount == 1)
                {
                    int entryCount = GetEntryCount(e.Parameter(1));
                    for (int a = 0; a < entryCount; a++)
                    {
                        entries[a + i].Delete(info);
                    }
                    i += entryCount;
                }
                else if (e.NameID == NamesActiveDotRegions.InsertItem && e.ParameterCount == 1)
                {
                    MathOnlyObj insertedExpr = e.Parameter(1);
                    // InsertItem consumes no child; its content is inserted through child i, or
                    // through the last child once i has passed every child, and
                    // ProcessExpressionEntry's insert advances ParentIndex itself.
                    int entryIndex = Math.Min(i, entries.Count - 1);
                    entries[entryIndex].InsertResult(insertedExpr, info);
                }
                else
                {
                    // The child gets only info.GroupInfo, so it builds its own ProcessInfo and
                    // does not see this ParentIndex.
                    entries[i].ProcessResult(e, info.GroupInfo);
                    i++;
                    info.ParentIndex++;
                }
            }
        }

        #endregion

        /// <summary>
        /// Passes the whole result to the first child; an empty list does nothing.
        /// </summary>
        private void ReplaceResult(MathOnlyObj resultExpr, CommandGroupInfo info)
        {
            if (entries.Count > 0)
            {
                entries[0].ProcessResult(resultExpr, info);
            }
        }

        /// <summary>
        /// Flattens the highlighted entries of all children in order.
        /// </summary>
        internal override IEnumerable<ProcessEntryBase> GetHighlightedEntries()
        {
            foreach (ProcessEntryBase entry in entries)
            {
                foreach (ProcessEntryBase e in entry.GetHighlightedEntries())
                {
                    yield return e;
                }
            }
        }
    }
}
