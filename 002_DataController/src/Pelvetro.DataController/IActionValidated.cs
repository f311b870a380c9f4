/*
 * Exposes, read-only, the validation type an implementer carries.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public interface IActionValidated
    {
        ActionValidateType ValidateType { get; }
    }
}
