/*
 * Defines window-related action commands. Each passes its own ActionCommandType to
 * ActionCommandBase and reports an outcome through Status after Execute. ShowWindowCommand holds
 * an IFormManager and a FormType given at construction, and turns that FormType into a form name
 * for IFormManager.ShowForm. The other three commands set Status to Success and do no further
 * work.
 */
using Zenlavik.Engine;
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
    public class CloseAllWindows : ActionCommandBase
    {
        public CloseAllWindows()
            : base(ActionCommandType.WindowCloseAll)
        {
        }

        public override void Execute()
        {
            Status = ActionCommandStatus.Success;
        }
    }

    public class RefreshAllWindows : ActionCommandBase
    {
        public RefreshAllWindows()
            : base(ActionCommandType.WindowRefreshAll)
        {
        }

        public override void Execute()
        {
            Status = ActionCommandStatus.Success;
        }
    }

    public class ShowWindowCommand : ActionCommandBase
    {
        private readonly FormType whichForm;
        private readonly IFormManager formManager;

        public ShowWindowCommand(IFormManager formManager, FormType whichForm)
            : base(ActionCommandType.WindowShow)
        {
            this.formManager = formManager;
            this.whichForm = whichForm;
        }

        public override void Execute()
        {
            // FormType values outside these four cases fall through the switch, so no form is
            // shown, but Status is still set to Success below.
            switch (whichForm)
            {
                case FormType.DocumentExplorer:
                    formManager.ShowForm("DocumentExplorer");
                    break;
                case FormType.Clipboard:
                    formManager.ShowForm("SymClipboard");
                    break;
                case FormType.UnitTestRunner:
                    formManager.ShowForm("UnitTestRunner");
                    break;
                case FormType.ObjectBrowser:
                    formManager.ShowForm("ObjectBrowser");
                    break;
            }

            Status = ActionCommandStatus.Success;
        }
    }

    public class DefaultScreenLayout : ActionCommandBase
    {
        public DefaultScreenLayout()
            : base(ActionCommandType.WindowDefaultScreen)
        {
        }

        public override void Execute()
        {
            Status = ActionCommandStatus.Success;
        }
    }
}
