/*
 * Holds the clipboard panel's list of item wrappers and keeps it in step with
 * SymExpressionClipboard. After each successful clipboard command, and after each click selection,
 * UpdateClipboard clears the list and refills it in clipboard order, reusing the wrapper cached on
 * each clipboard item. Selection lives in SymExpressionClipboard; the wrappers only mirror it. The
 * Delete key and a double click become delete and paste commands, while pasting into this panel
 * and keyboard focus are turned off.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class PelvetroClipboardContent : ModuleContentBase
    {
        /// <summary>
        /// Rebuilt from scratch by UpdateClipboard, so its order matches
        /// SymExpressionClipboard.Items, which SelectShift relies on for its index ranges.
        /// </summary>
        private readonly ViewModelList<PelvetroClipboardItemViewModel, PelvetroClipboardItemContent> itemList;

        public ObservableCollection<PelvetroClipboardItemViewModel> Items { get => itemList.Items; }

        public override ITypeComparer TypeComparer => DataProvider.TypeComparer;

        public PelvetroClipboardContent(IDataProvider dataProvider) : base(null, dataProvider, null)
        {
            itemList = new ViewModelList<PelvetroClipboardItemViewModel, PelvetroClipboardItemContent>();

            ViewModel = new PelvetroClipboardViewModel(this);
            container = new MemberContainer(new SymClipboardMember());
            // The panel is created unfocusable, and SetKeyboardFocus is left empty to match.
            IsFocusable = false;
        }

        public override void Shutdown()
        {
            itemList.Shutdown();
            base.Shutdown();
        }

        internal override bool EscapeNoneBefore()
        {
            return false;
        }

        protected override void RebuildDisplay()
        {
            // Not used for clipboard since it doesn't retain expressions after a paste
        }

        protected override void SetupHighlight()
        {
            highlight = new SymHighlightClipboard(this);
        }

        public override void ExternalCommandComplete(IActionCommand command)
        {
            base.ExternalCommandComplete(command);

            // Failed commands leave the list as it was.
            if (command.Status == ActionCommandStatus.Success)
            {
                switch (command.Command)
                {
                    case ActionCommandType.ClipboardClear:
                        UpdateClipboard();
                        break;
                    case ActionCommandType.ClipboardDelete:
                        UpdateClipboard();
                        break;
                    case ActionCommandType.ClipboardPaste:                       
                        UpdateClipboard();
                        break;
                    case ActionCommandType.ClipboardSelectItem:
                        UpdateClipboard();
                        // Runs after the rebuild, so the lookup sees the new selection flags.
                        BringSelectedIntoView();
                        break;                      
                }
            }
        }

        private void UpdateClipboard()
        {
            itemList.Clear();
            foreach (var item in SymExpressionClipboard.Items)
            {
                // Each clipboard item caches its wrapper in Content, so a wrapper is built once
                // per item and reused on every later rebuild.
                if (item.Content == null)
                    item.Content = new PelvetroClipboardItemContent(item, this);

                itemList.Add(item.Content);
            }
        }

        private void BringSelectedIntoView()
        {
            // With several items selected, only the first in list order is scrolled to; with none
            // selected, nothing happens.
            PelvetroClipboardItemContent first = itemList.FirstOrDefault(item => item.Item.Selected);
            first?.BringIntoView();
        }

        internal override IEnumerable<MathExpressionContent> GetExpressionList()
        {
            foreach (var item in itemList)
                yield return item.Expression;
        }

        internal override IEnumerable<ContentBase> GetContentList()
        {
            foreach (var item in itemList)
                yield return item.Expression;
        }

        internal override int GetItemIndex(ContentBase nxtExpr)
        {
            // Always 0, whatever item is passed in.
            return 0;
        }

        internal override bool CanPaste()
        {
            return false;
        }

        // Called from the ContentClickInfo when you select an item.
        internal void Select(SymExpressionClipboardItem item)
        {
            SymExpressionClipboard.Select(item);
            UpdateClipboard();
        }

        // Called from the ContentClickInfo when you control-select an item.
        internal void SelectControl(SymExpressionClipboardItem item)
        {
            SymExpressionClipboard.SelectAdd(new List<SymExpressionClipboardItem> { item });
            UpdateClipboard();
        }

        // Called from the ContentClickInfo when you shift-select an item.
        internal void SelectShift(SymExpressionClipboardItem item)
        {
            // -1 stands for "before the first item", so with no earlier selection the range runs
            // from index 0 to the clicked item.
            int startIndex = -1;

            SymExpressionClipboardItem lastSelected = SymExpressionClipboard.LastSelected();
            if (lastSelected != null)
            {
                // Single requires exactly one wrapper holding the last-selected item and throws if
                // there is none or more than one.
                var startItem = itemList.Single(nxt => nxt.Item == lastSelected);
                startIndex = itemList.IndexOf(startItem);
            }

            var endItem = itemList.First(i => i.Item == item);
            int endIndex = itemList.IndexOf(endItem);

            // Example, backward: last selected at 5 and clicked at 2 gives start 1 and end 5, so
            // items 2 to 5 are added. Forward: last selected at 1 and clicked at 4 adds items 2 to
            // 4, leaving out the anchor because it is already selected. Clicking the anchor itself
            // adds nothing.
            if (startIndex > endIndex)
            {
                int t = endIndex;
                endIndex = startIndex;
                startIndex = t - 1;
            }

            var list = new List<SymExpressionClipboardItem>();
            for (int i = startIndex + 1; i <= endIndex; i++)
            {
                list.Add(itemList[i].Item);
            }

            SymExpressionClipboard.SelectAdd(list);
            UpdateClipboard();
        }

        public override void SetKeyboardFocus()
        {
            
        }

        internal override void PreviewKeyDown(ProcessKeyGesture processGesture)
        {
            // Only a bare Delete acts; Shift+Delete, Ctrl+Delete and other combinations pass
            // through.
            if (processGesture.Gesture.Key == Key.Delete && processGesture.Gesture.Modifiers == ModifierKeys.None)
            {
                var command = new DeleteClipboardCommand();
                ProcessCommand(command);
            }
        }

        /// <summary>
        /// Any left double click in the panel issues a paste command; the clicked content in info
        /// is not passed on.
        /// </summary>
        internal override void MouseLeftDoubleClick(ContentClickInfo info)
        {
            var command = new PasteClipboardCommand();
            ProcessCommand(command);
        }        
    }
}
