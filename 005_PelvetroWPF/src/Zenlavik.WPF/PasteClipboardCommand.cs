/*
 * Clipboard paste command whose Execute only sets Status to Success; it leaves clipboard data
 * unchanged and does not assign Result.
 */
namespace Zenlavik.WPF
{
    using global::System.Collections.Generic;
    using Zenlavik.DataController;
    using Zenlavik.Engine;

    public class PasteClipboardCommand : ActionCommandBase
    {
        public PasteClipboardCommand()
            : base(ActionCommandType.ClipboardPaste)
        { }

        public override void Execute()
        {
            this.Status = ActionCommandStatus.Success;
        }
    }
}
