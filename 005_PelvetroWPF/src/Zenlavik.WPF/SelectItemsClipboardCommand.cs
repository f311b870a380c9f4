namespace Zenlavik.WPF
{
    using Zenlavik.DataController;
    using Zenlavik.Engine;
    using Zenlavik.VisualDisplay;
    using global::System.Collections.Generic;

    /// <summary>
    /// This class is used to send details of a click on a clipboard item to the view model.  
    /// </summary>
    public class SelectItemsClipboardCommand : ActionCommandBase
    {
        public List<SymExpressionClipboardItem> Items;

        public SelectItemsClipboardCommand(SymExpressionClipboardItem item)
            : base(ActionCommandType.ClipboardSelectItem)
        {
            // A single item is wrapped in a one-element list, so receivers always read Items.
            Items = new List<SymExpressionClipboardItem>() { item };
        }

        public SelectItemsClipboardCommand(List<SymExpressionClipboardItem> items)
            : base(ActionCommandType.ClipboardSelectItem)
        {
            // The list is stored as passed, so the caller's later changes show up here.
            Items = items;
        }

        /// <summary>
        /// Execute only marks success. The selection itself travels in Items.
        /// </summary>
        public override void Execute()
        {
            Status = ActionCommandStatus.Success;
        }
    }
}
