/*
 * Wraps a build request as a command: Execute passes the BuildType chosen at construction to the
 * controller's BuildCode and then marks itself executed.
 */
using Zenlavik.Core;
using Zenlavik.Engine;
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
    public class BuildCodeCommand : ActionCommandBase, IActionCommandController
    {
        public IContentEditor Controller { get; set; }
        private readonly BuildType whichBuild;
        public BuildCodeCommand (BuildType all) : base(ActionCommandType.BuildCode)
        {
            whichBuild = all;
        }

        public override void Execute()
        {
            Controller.BuildCode(whichBuild);
            Status = ActionCommandStatus.Executed;
        }
    }
}
