/*
 * Adds highlight handling to a list of content items: finding highlighted items, stepping to a
 * neighbour by offset, and Ctrl/Shift-click selection. Selection is tracked by Anchor and CurPos
 * marks stored in each item's HighlightedContent. Ctrl toggles a single item. Shift highlights the
 * contiguous run between the anchored item and the clicked one.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System.Collections.Generic;

namespace Pelvetro.WPF
{
  internal class HighlightableList<V, C> : ViewModelList<V, C> where V : ViewModelBase where C : ContentBase
  {
    public C GetItem(C currentItem, int offset)
    {
      // A currentItem not in the list gives IndexOf -1, so an offset of 1 returns the first item
      // rather than null.
      var index = IndexOf(currentItem) + offset;
      if ((index < 0) || (index >= Count))
        return null;
      return this[index];
    }

    public IEnumerable<C> GetHighlightedItems()
    {
      foreach (var item in this)
        if (item.HasHighlight())
          yield return item;
    }

    public bool HasHighlight()
    {
      foreach (var item in this)
        if (item.HasHighlight())
          return true;
      return false;
    }

    public bool HasID(int id)
    {
      foreach (var item in this)
        if (item.HasID(id))
          return true;
      return false;
    }

    public string ClipboardData(PelvetroClipboardFormat format)
    {
      // Only the first highlighted item supplies clipboard data, even when several are
      // highlighted.
      foreach (var item in this)
      {
        if (item.HasHighlight())
          return item.ClipboardData(format);
      }
      return null; 
    }

    /// <summary>
    /// Highlighting a new item clears CurPos from every item. Un-highlighting is skipped for the
    /// anchored item so the Shift range keeps its start. It returns true for any non-null item.
    /// </summary>
    public bool CtrlHighlight(C highlightItem)
    {
      if (highlightItem != null)
      {
        if (highlightItem.HasHighlight())
        {
          if (GetMarkIndex(MarkType.Anchor) != IndexOf(highlightItem))
            highlightItem.ClearHighlight();
        }
        else
        {
          highlightItem.HighlightedContent.SetHighlight();
          ClearMark(MarkType.CurPos);
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Needs an existing Anchor and returns false otherwise. After the call Anchor sits on the
    /// lower end of the range and CurPos on the higher. Example: anchor 2, click 5 marks 2 as
    /// Anchor, 3 and 4 plain, and 5 as CurPos. Items outside the range are not touched.
    /// </summary>
    public bool ShiftHighlight(C highlightItem)
    {
      if (highlightItem != null)
      {
        var anchorIndex = GetMarkIndex(MarkType.Anchor);
        if (anchorIndex >= 0)
        {
          var newIndex = IndexOf(highlightItem);
          if (anchorIndex < newIndex)
          {
            this[anchorIndex].HighlightedContent.SetHighlightMultiple(MarkType.Anchor, MarkType.None);
            for (int i = anchorIndex + 1; i < newIndex; i++)
              this[i].HighlightedContent.SetHighlightMultiple(MarkType.None, MarkType.None);
            this[newIndex].HighlightedContent.SetHighlightMultiple(MarkType.None, MarkType.CurPos);
          }
          else if (newIndex == anchorIndex)
          {
            this[newIndex].HighlightedContent.SetHighlightMultiple(MarkType.Anchor, MarkType.CurPos);
          }
          else
          {
            this[newIndex].HighlightedContent.SetHighlightMultiple(MarkType.Anchor, MarkType.None);
            for (int i = newIndex + 1; i < anchorIndex; i++)
              this[i].HighlightedContent.SetHighlightMultiple(MarkType.None, MarkType.None);
            this[anchorIndex].HighlightedContent.SetHighlightMultiple(MarkType.None, MarkType.CurPos);
          }
          highlightItem.ProcessCommand(new NotifyHighlightChange(false));
          return true;
        }
      }
      return false;
    }

    private int GetMarkIndex(MarkType whichMark)
    {
      foreach (var item in this)
        if (item.HighlightedContent.HasMark(whichMark))
          return IndexOf(item);
      return -1;
    }

    private void ClearMark(MarkType whichMark)
    {
      foreach (var item in this)
        item.HighlightedContent.ClearHighlightMark(whichMark);
    }
  }
}
