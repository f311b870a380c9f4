/*
 * Records which kinds of action have already been confirmed, keyed by their validation type, so
 * that a command can check whether a step has been approved. A `ValidationList` holds at most one
 * entry per type.
 */
using Zenlavik.Engine;
using System.Collections.Generic;

namespace Zenlavik.DataController
{
    public class ActionValidated : IActionValidated
    {
        public ActionValidated(ActionValidateType whichAction)
        {
            ValidateType = whichAction;
        }

        public ActionValidateType ValidateType { get; }
    }

    public class ValidationList
    {
        public void Add(IActionValidated validation)
        {
            // `Dictionary.Add` throws `ArgumentException` if a validation of the same type is
            // already present, so each type may be added only once.
            validateList.Add(validation.ValidateType, validation);
        }

        public bool Contains(ActionValidateType whichAction)
        {
            return validateList.ContainsKey(whichAction);
        }

        readonly Dictionary<ActionValidateType, IActionValidated> validateList = new Dictionary<ActionValidateType, IActionValidated>();
    }
}
