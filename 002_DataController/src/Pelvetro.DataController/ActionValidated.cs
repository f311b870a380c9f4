/*
 * Marks one validation type as done, for adding to a command's validation list.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public class ActionValidated : IActionValidated
    {
        public ActionValidated(ActionValidateType whichAction)
        {
            ValidateType = whichAction;
        }


        public ActionValidateType ValidateType { get; }
    }
}
