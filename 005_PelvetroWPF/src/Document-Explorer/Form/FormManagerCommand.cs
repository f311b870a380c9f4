using Zenlavik.Engine;
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
    public class CloseAllWindows : ActionCommandBase
    {
        public CloseAllWindows()
            : base(ActionCommandType.CloseAllWindows)
        {
        }

        public override void Execute()
        {
            Status = ActionCommandStatus.Done;
        }
    }

    public class RefreshAllWindows : ActionCommandBase
    {
        public RefreshAllWindows()
            : base(ActionCommandType.RefreshAllWindows)
        {
        }

        public override void Execute()
        {
            Status = ActionCommandStatus.Done;
        }
    }

    public class ShowWindowCommand : ActionCommandBase
    {
        private readonly FormType whichForm;
        private readonly IFormManager formManager;

        public ShowWindowCommand(IFormManager formManager, FormType whichForm)
            : base(ActionCommandType.ShowWindowCommand)
        {
            this.formManager = formManager;
            this.whichForm = whichForm;
        }

        public override void Execute()
        {
            switch (whichForm)
            {
                case FormType.DocumentExplorer:
                    formManager.ShowDocumentExplorer();
                    break;
                case FormType.Clipboard:
                    formManager.ShowSymClipboard();
                    break;
                case FormType.UnitTestRunner:
                    formManager.ShowUnitTestRunner();
                    break;
                case FormType.ObjectBrowser:
                    formManager.ShowObjectBrowser(null);
                    break;
            }

            Status = ActionCommandStatus.Done;
        }
    }

    public class DefaultScreenLayout : ActionCommandBase
    {
        public DefaultScreenLayout()
            : base(ActionCommandType.DefaultScreenLayout)
        {
        }

        public override void Execute()
        {
            Status = ActionCommandStatus.Done;
        }
    }
}
