using Pelvetro.DataController;
using Pelvetro.Engine;
using System.Collections.Generic;

namespace Pelvetro.WPF
{
  // The **Paste Clipboard** action pastes the selected clipboard items into the document.
  public class PasteClipboardCommand : ActionCommandBase
  {
    /// <summary>
    /// This action only reports success; no clipboard work is done in Execute.
    /// </summary>
    public PasteClipboardCommand() : base(ActionCommandType.PasteClipboard) { }

    public override void Execute()
    {
      Status = ActionCommandStatus.Success;
    }
  }
  // The **Delete Clipboard** action deletes the selected clipboard items.
  public class DeleteClipboardCommand : ActionCommandBase
  {
    public DeleteClipboardCommand() : base(ActionCommandType.DeleteItemClipboard)
    {
      // DontRecord is set in the constructor, so it is already in place before Execute runs.
      Result = ActionCommandResult.DontRecord;
    }

    public override void Execute()
    {
      SymExpressionClipboard.DeleteSelectedExpressionList();
      // Success is set only after the deletion returns, so an exception from it leaves Status
      // unchanged.
      Status = ActionCommandStatus.Success;
    }
  }
  // The **Clear Clipboard** action removes all the clipboard items.
  public class ClearClipboardCommand : ActionCommandBase
  {
    public ClearClipboardCommand() : base(ActionCommandType.ClearClipboard)
    {
      Result = ActionCommandResult.DontRecord;
    }

    public override void Execute()
    {
      SymExpressionClipboard.ClearExpressionList();
      Status = ActionCommandStatus.Success;
    }
  }
  // The **Sort Clipboard** action takes a list of SymExpressions and puts them in
  // chronological order.   It takes no parameters and returns no results.
  // The chronological order is based on the the last time the expression was saved.
  public class SortClipboardCommand : ActionCommandBase
  {
    public SortClipboardCommand() : base(ActionCommandType.SortClipboard)
    {
      Result = ActionCommandResult.DontRecord;
    }

    public override void Execute()
    {
      SymExpressionClipboard.SortExpressionList();
      Status = ActionCommandStatus.Success;
    }
  }

  // The **Select Items Clipboard** action selects all the given clipboard items.
  public class SelectItemsClipboardCommand : ActionCommandBase
  {
    public List<SymExpressionClipboardItem> Items;

    public SelectItemsClipboardCommand(SymExpressionClipboardItem item) : base(ActionCommandType.SelectItemClipboard)
    {
      // The null-forgiving operator only silences the nullable warning; a null item still becomes
      // the single list entry.
      Items = [item!];
    }

    public SelectItemsClipboardCommand(List<SymExpressionClipboardItem> items) : base(ActionCommandType.SelectItemClipboard)
    {
      // The caller's list reference is stored as is, so later changes the caller makes to it show
      // in Items.
      Items = items;
    }

    public override void Execute()
    {
      Status = ActionCommandStatus.Success;
    }
  }
}
