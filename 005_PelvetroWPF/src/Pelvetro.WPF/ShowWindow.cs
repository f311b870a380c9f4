/*
 * A command that asks the form manager to show one of four tool windows, mapping each form type to
 * the name string it passes.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class ShowWindowCommand : ActionCommandBase
    {
        private readonly FormType whichForm;
        private readonly IFormManager formManager;
        public ShowWindowCommand(IFormManager formManager, FormType whichForm) : base(ActionCommandType.ShowForm)
        {
            this.formManager = formManager;
            this.whichForm = whichForm;
        }

        public override void Execute()
        {
            // Any other form type shows nothing, yet the status is still set to Executed.
            switch (whichForm)
            {
                case FormType.DocumentExplorer:
                    formManager.ShowForm("DocumentExplorer");
                    break;
                case FormType.Clipboard:
                    formManager.ShowForm("PelvetroClipboard");
                    break;
                case FormType.UnitTestRunner:
                    formManager.ShowForm("UnitTestRunner");
                    break;
                case FormType.ObjectBrowser:
                    formManager.ShowForm("ObjectBrowser");
                    break;
            }

            Status = ActionCommandStatus.Executed;
        }
    }
}
