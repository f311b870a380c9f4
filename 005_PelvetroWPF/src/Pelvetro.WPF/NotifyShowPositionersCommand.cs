/*
 * Highlight-change notification carrying one flag, Showing, that says whether positioners are
 * shown.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class NotifyShowPositionersCommand : NotifyHighlightChange
    {
        public bool Showing;

        public NotifyShowPositionersCommand(bool showing) : base(ActionCommandType.NotifyShowPositioners)
        {
            this.Showing = showing;
        }
    }
}
