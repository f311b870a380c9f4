/*
 * Issuer contract with a shutdown flag and callbacks for completed commands, both its own and
 * external ones.
 */
namespace Pelvetro.DataController
{
    public interface IMathCommandSource
    {
        bool IsShutdown { get; }
        void CommandComplete(IActionCommand command);
        void ExternalCommandComplete(IActionCommand command);
    }
}
