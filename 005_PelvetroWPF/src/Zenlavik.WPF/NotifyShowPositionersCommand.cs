/*
 * Highlight-change notification of type NotifyShowPositioners carrying whether positioners are
 * being shown or hidden.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    public class NotifyShowPositionersCommand : NotifyHighlightChange
    {
        public bool Showing;
        public NotifyShowPositionersCommand(bool showing) : base(ActionCommandType.NotifyShowPositioners)
        {
            Showing = showing;
        }

    }
}
