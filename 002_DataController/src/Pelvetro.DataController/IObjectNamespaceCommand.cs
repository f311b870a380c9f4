/*
 * A container command that also exposes an object module namespace.
 */
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
{
    public interface IObjectNamespaceCommand: IActionCommand, IActionCommandContainer
    {
        ObjectModuleNamespace ModuleNamespace { get; }
    }
}
