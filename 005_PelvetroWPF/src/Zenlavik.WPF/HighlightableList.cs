/*
 * Gives a list of content items highlight helpers: locating highlighted items, moving to a
 * neighbour by offset, and multi-selection driven by Ctrl and Shift clicks. The selection state is
 * not held here but in two marks, Start and Caret, kept in each item's HighlightedContent.
 * GetMarkIndex finds the mark holder and ClearMark removes a mark from every item. Ctrl toggles
 * one item; Shift extends a range from the Start holder to the clicked item.
 */
using System.Collections.Generic;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    internal class HighlightableList<V, C> : ViewModelList<V, C> 
        where V : ViewModelBase 
        where C : ContentBase
    {
        public C GetItem(C currentItem, int offset)
        {
            // An item not in the list yields IndexOf -1, so offset 1 returns the first element and
            // offset 0 returns null.
            var index = IndexOf(currentItem) + offset;
            if (index < 0 || index >= Count)
                return null; 
            return this[index];
        }

        public IEnumerable<C> GetHighlightedItems()
        {
            foreach (var contentItem in this)
            {
                if (contentItem.HasHighlight())
                    yield return contentItem;
            }
        }

        public bool HasHighlight()
        {
            foreach (var contentItem in this)
            {
                if (contentItem.HasHighlight())
                    return true;
            }
            return false;
        }
       
        public bool HasID(int id)
        {
            foreach (var contentItem in this)
            {
                if (contentItem.HasID(id))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the data of the first highlighted item only; null when nothing is highlighted.
        /// </summary>
        public string ClipboardData(PelvetroClipboardFormat format)
        {
            foreach (var item in this)
            {
                if (item.HasHighlight())
                    return item.ClipboardData(format);
            }

            return null;
        }

        /// <summary>
        /// A highlighted item is cleared unless it holds Start, which keeps the range origin
        /// intact. An unhighlighted item becomes highlighted and the Caret mark is removed from all
        /// items. It returns true whenever highlightItem is non-null.
        /// </summary>
        public bool CtrlHighlight(C highlightItem)
        {
            if (highlightItem != null)
            {
                if (highlightItem.HasHighlight())
                {
                    if (GetMarkIndex(MarkType.Start) != IndexOf(highlightItem))
                        highlightItem.ClearHighlight();
                }
                else
                {
                    highlightItem.HighlightedContent.SetHighlight();
                    ClearMark(MarkType.Caret);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when no item holds Start. Otherwise every item between the Start holder
        /// and the clicked item is highlighted, Start goes to the lower index and Caret to the
        /// higher. Example: Start at 4 and a click on 1 gives 1 Start, 2 and 3 plain, and 4 Caret.
        /// Items outside that range keep their state, and the clicked item is then notified of the
        /// change.
        /// </summary>
        public bool ShiftHighlight(C highlightItem)
        {
            if (highlightItem != null)
            {
                var startIndex = GetMarkIndex(MarkType.Start);
                if (startIndex >= 0)
                {
                    var stopIndex = IndexOf(highlightItem);
                    if (startIndex < stopIndex) 
                    {
                        this[startIndex].HighlightedContent.SetHighlightMultiple(MarkType.Start, MarkType.None);
                        for (var index = startIndex + 1; index < stopIndex; index++)
                            this[index].HighlightedContent.SetHighlightMultiple(MarkType.None, MarkType.None);
                        this[stopIndex].HighlightedContent.SetHighlightMultiple(MarkType.None, MarkType.Caret);
                    }
                    else if (stopIndex == startIndex)
                        this[stopIndex].HighlightedContent.SetHighlightMultiple(MarkType.Start, MarkType.Caret);
                    else
                    {
                        this[stopIndex].HighlightedContent.SetHighlightMultiple(MarkType.Start, MarkType.None);
                        for (var index = stopIndex + 1; index < startIndex; index++) 
                            this[index].HighlightedContent.SetHighlightMultiple(MarkType.None, MarkType.None);
                        this[startIndex].HighlightedContent.SetHighlightMultiple(MarkType.None, MarkType.Caret);
                    }
                    highlightItem.ProcessCommand(new NotifyHighlightChange(false));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the index of the first item carrying the mark, or -1 when none does.
        /// </summary>
        private int GetMarkIndex(MarkType whichMark)
        {
            foreach (var item in this)
            {
                if (item.HighlightedContent.HasMark(whichMark))
                    return IndexOf(item);
            }

            return -1;
        }

        private void ClearMark(MarkType whichMark)
        {
            foreach (var item in this)
            {
                item.HighlightedContent.ClearHighlightMark(whichMark);
            }
        }
    }
}
