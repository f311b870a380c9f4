/*
 * Pairs a command type with a file name; Execute is empty, so running it changes no state on its
 * own.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public class ActionCommandFile : ActionCommandBase
    {
        public string FileName;
        public ActionCommandFile() { }
        public ActionCommandFile(ActionCommandType command, string fileName) : base(command)
        {
            FileName = fileName;
        }
        public override void Execute()
        {

        }
    }
}
