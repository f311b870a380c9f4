/*
 * Keeps a per-node highlight flag. Setting the flag sends a NotifyHighlightChange command up the
 * parent chain through ProcessCommand. Clearing it can spare listed items. Copy and cut are
 * allowed when this node itself is highlighted, in addition to the base check of highlighted child
 * items.
 */
using System.Linq;
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
    public abstract class HighlightedContentBase : ContentBase
    {
        public bool Highlight { get; private set; }

        public HighlightedContentBase(ContentBase parentContent)
            : base(parentContent)
        {
        }

        internal override bool HasHighlight()
        {
            return Highlight;
        }

        internal override void ClearHighlight(System.Collections.Generic.IEnumerable<ContentBase> excludedItems = null)
        {
            // Items in excludedItems keep their highlight; a null list clears unconditionally.
            // Clearing sends no notification.
            if (excludedItems == null || !excludedItems.Contains(this))
                Highlight = false;
        }

        internal override void SetHighlight()
        {
            Highlight = true;
            // The flag is set before the command is sent, so handlers up the chain see the new
            // state.
            ProcessCommand(new NotifyHighlightChange());
        }

        internal override bool CanCopy()
        {
            return Highlight || base.CanCopy();
        }
        internal override bool CanCut()
        {
            // When this node is highlighted this returns true without reaching the base Editable
            // check.
            return Highlight || base.CanCut();
        }
    }
}
