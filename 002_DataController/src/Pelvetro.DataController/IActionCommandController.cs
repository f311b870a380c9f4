/*
 * Exposes a settable content editor, so one can be assigned to an implementer.
 */
namespace Pelvetro.DataController
{
    public interface IActionCommandController
    {
        IContentEditor Controller { get; set; }
    }
}
