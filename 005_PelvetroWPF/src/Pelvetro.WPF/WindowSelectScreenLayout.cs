/*
 * Defines a command that carries the chosen screen layout file name with its type. Executing it
 * only sets its status to Success and does not use the name itself.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class WindowSelectScreenLayout : ActionCommandBase
    {
        public string ScreenLayoutFileName;

        public WindowSelectScreenLayout(string screenLayoutFileName) : base(ActionCommandType.WindowSelectScreenLayout)
        {
            ScreenLayoutFileName = screenLayoutFileName;
        }

        public override void Execute()
        {
            Status = ActionCommandStatus.Success;
        }
    }
}
