/*
 * Keeps a static history of expressions copied to the clipboard, newest first, and mirrors the
 * selected ones onto the system clipboard. Each item's SelectedOrder is -1 when the item is
 * unselected, or its position in the selection order. SetDataObject takes in new clipboard data:
 * it trims the history, clears all selections, removes duplicates and inserts the new expressions
 * at the front as selected. It then notifies the DataProvider and places the data on the system
 * clipboard. Select, SelectAdd, DeleteSelectedExpressionList and ClearExpressionList change the
 * list or the selection and rewrite the system clipboard. Items' Content objects are shut down
 * when items are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class SymExpressionClipboardItem
    {
        /// <summary>
        /// A new Guid for each item, so equal expressions in separate items keep distinct IDs.
        /// </summary>
        public readonly Guid ID = Guid.NewGuid();
        public MathOnlyObj Expression;
        /// <summary>
        /// -1 means unselected; 0 and above give the order in which items were selected.
        /// </summary>
        public int SelectedOrder;
        public PelvetroClipboardItemContent Content;
        public bool Selected { get {return SelectedOrder>=0;} }
        public SymExpressionClipboardItem(MathOnlyObj expr, int order)
        {
            Expression = expr;
            SelectedOrder = order;
        }
    }
    public static class SymExpressionClipboard
    {
        private static readonly List<SymExpressionClipboardItem> expressionList = new();
        /// <summary>
        /// Optional; change notifications are skipped while it is null.
        /// </summary>
        internal static IDataProvider DataProvider;
        /// <summary>
        /// The cap is applied before new items are inserted, so the list can exceed it until the
        /// next SetDataObject.
        /// </summary>
        public const int MaxExpressionCount = 1000;
        public static IEnumerable<SymExpressionClipboardItem> Items { get { return expressionList; } }
        // Update system clipboard with contents of expressionList using selected items
        private static void UpdateClipboardFromExpressionList()
        {
            DataObject dataObject = new DataObject();
            // Selection order decides the order in which expressions are written to the clipboard,
            // not the list order.
            var selectedList = expressionList.Where(i => i.Selected).OrderBy(i => i.SelectedOrder).ToList();
            if (selectedList.Count > 0)
            {
                // Several items are copied into a ContentList wrapper, and a single item is copied
                // alone; with no selection an empty DataObject is still placed on the clipboard.
                if (selectedList.Count > 1)
                {
                    MathOnlyObj list = new MathOnlyObj(NamesActiveDotRegions.ContentList);
                    foreach (MathOnlyObj item in selectedList.Select(i => i.Expression))
                    {
                        MathOnlyObj dup = new MathOnlyObj(item);
                        list.Add(dup);
                    }
                    dataObject.SetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.Expression), list.ToXml().ToString());
                }
                else
                {
                    MathOnlyObj item = new MathOnlyObj(selectedList[0].Expression);
                    dataObject.SetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.Expression), item.ToXml().ToString());
                }
            }
            Clipboard.SetDataObject(dataObject);
        }
        public static void ClearExpressionList()
        {
            foreach (SymExpressionClipboardItem item in expressionList)
            {
                if (item.Content != null)
                {
                    item.Content.Shutdown();
                    item.Content = null;
                }
            }
            expressionList.Clear();
            UpdateClipboardFromExpressionList();
        }
        internal static void DeleteSelectedExpressionList()
        {
            foreach (SymExpressionClipboardItem item in expressionList.Where(item => item.Selected))
            {
                if (item.Content != null)
                {
                    item.Content.Shutdown();
                    item.Content = null;
                }
            }
            // After this, no remaining item is selected, which is why the first item is selected
            // again below.
            expressionList.RemoveAll(i => i.Selected);
            if (expressionList.Count > 0)
            {
                // Top item becomes last clipboard pasted
                expressionList.First().SelectedOrder = 0;
            }
            UpdateClipboardFromExpressionList();
        }
        public static void SortExpressionList()
        {
            // Selected items are moved to the front in ascending selection order. Orders 2, 0, 1
            // are inserted at index 0 as 2, then 1, then 0, so the front reads 0, 1, 2. The system
            // clipboard is not updated.
            List<SymExpressionClipboardItem> items = new List<SymExpressionClipboardItem>(expressionList.Where(i => i.Selected));
            expressionList.RemoveAll(i => i.Selected);
            foreach (SymExpressionClipboardItem expression in items.OrderByDescending(i => i.SelectedOrder))
            {
                expressionList.Insert(0, expression);
            }
        }
        public static SymExpressionClipboardItem LastSelected()
        {
            // The list must not be empty, since Max throws on an empty sequence. If nothing is
            // selected the maximum is -1, and the Selected check makes the result null.
            int maxSelectedOrder = expressionList.Max(nxt => nxt.SelectedOrder);
            return expressionList.SingleOrDefault(nxt => nxt.Selected && nxt.SelectedOrder == maxSelectedOrder);
        }
        public static void Select(SymExpressionClipboardItem item)
        {
            foreach (SymExpressionClipboardItem u in expressionList)
            {
                // Clears every selection so that only the given item is selected, with order 0.
                u.SelectedOrder = -1;
            }
            item.SelectedOrder = 0;
            UpdateClipboardFromExpressionList();
        }
        public static void SelectAdd(List<SymExpressionClipboardItem> items)
        {
            // Works as a toggle for the batch: if any item in it is unselected, all items get
            // consecutive orders after the current maximum (maximum 2 and two items give 3 and 4).
            // If all are already selected, all are deselected.
            if (items.FirstOrDefault(i => !i.Selected) != null)
            {
                int selectedOrder = expressionList.Max(i => i.SelectedOrder);
                foreach (SymExpressionClipboardItem item in items)
                {
                    selectedOrder++;
                    item.SelectedOrder = selectedOrder;
                }
            }
            else
            {
                foreach (SymExpressionClipboardItem item in items)
                {
                    item.SelectedOrder = -1;
                }
            }
            UpdateClipboardFromExpressionList();
        }
        public static void Initialize()
        {
            // Seeds the history from whatever the system clipboard holds. A ClipboardList is
            // unpacked with orders 0, 1, 2 and so on; any other expression is added at the front
            // with order 0.
            MathOnlyObj expression = PelvetroClipboard.GetExpression();
            if (expression != null)
            {
                if (expression.NameID == NamesClipboard.ClipboardList)
                {
                    int order = 0;
                    foreach (MathOnlyObj list in expression)
                    {
                        expressionList.Add(new SymExpressionClipboardItem(list, order++));
                    }
                }
                else
                {
                    expressionList.Insert(0, new SymExpressionClipboardItem(expression, 0));
                }
                if (DataProvider != null)
                {
                    NotifyCommand notify = new(ActionCommandType.NotifyClipboardChanged);
                    DataProvider.ProcessCommand(notify);
                }
            }
        }

        public static MathOnlyObj GetExpressionListSelect()
        {
            MathOnlyObj expr = null;
            // One selection returns the stored expression itself. Several return a ClipboardList
            // in list order rather than selection order. None returns null.
            int count = expressionList.Count(i => i.Selected);
            if (count == 1)
            {
                return expressionList.First(i => i.Selected).Expression;
            }
            if (count > 1)
            {
                expr = new MathOnlyObj(NamesClipboard.ClipboardList);
                foreach (SymExpressionClipboardItem item in expressionList.Where(i => i.Selected))
                {
                    expr.Add(item.Expression);
                }
            }
            return expr;
        }

        internal static void SetDataObject(IDataObject dataObject)
        {
            if (dataObject != null)
            {
                // Only data in the Expression format changes the history, but any non-null data
                // object is still placed on the system clipboard.
                if (dataObject.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.Expression)))
                {
                    TrimExpressionList();
                    foreach (var item in expressionList)
                    {
                        item.SelectedOrder = -1;
                    }
                    MathOnlyObj expr = PelvetroClipboard.BuildExpression(dataObject);
                    // List forms are unpacked so that each entry becomes its own history item.
                    if (expr.NameID == NamesActiveDotRegions.ContentList ||
                         expr.NameID == NamesActiveDotRegions.ItemList)
                    {
                        List<MathOnlyObj> list = new List<MathOnlyObj>();
                        foreach (MathOnlyObj item in expr)
                        {
                            // Each entry first removes equal items already in the history, so
                            // re-copying an expression moves it to the front instead of repeating
                            // it.
                            RemoveDuplicates(item);
                            list.Add(item);
                        }
                        int order = 0;
                        foreach (MathOnlyObj item in list)
                        {
                            // Inserting at index order keeps the source sequence at the front: [X,
                            // Y] copied onto [A] gives [X, Y, A], with X at order 0 and Y at order
                            // 1.
                            AddItem(item, order);
                            order++;
                        }
                    }
                    else
                    {
                        RemoveDuplicates(expr);
                        AddItem(expr, 0);
                    }
                    UpdateList();
                }
                Clipboard.SetDataObject(dataObject);
            }
        }
        private static void TrimExpressionList()
        {
            // Drops items from the end, the oldest, and shuts down their content first.
            while (expressionList.Count > MaxExpressionCount)
            {
                expressionList[^1].Content?.Shutdown();
                expressionList.RemoveAt(expressionList.Count - 1);
            }
        }
        private static void RemoveDuplicates(MathOnlyObj expr)
        {
            // An item counts as a duplicate only if its expression matches on both IsSameAs and
            // IsPropertiesSameAs; those items have their content shut down before removal.
            foreach (SymExpressionClipboardItem item in expressionList.Where(cl => cl.Expression.IsSameAs(expr) && cl.Expression.IsPropertiesSameAs(expr, true)))
            {
                item.Content?.Shutdown();
            }
            // remove any duplicate entries
            expressionList.RemoveAll(cl => cl.Expression.IsSameAs(expr) && cl.Expression.IsPropertiesSameAs(expr, true));
        }
        private static void AddItem(MathOnlyObj expr, int order)
        {
            expressionList.Insert(order, new SymExpressionClipboardItem(expr, order));
        }
        private static void UpdateList()
        {
            if (DataProvider != null)
            {
                NotifyCommand notify = new(ActionCommandType.NotifyClipboardChanged);
                DataProvider.ProcessCommand(notify);
            }
        }
    }
}
