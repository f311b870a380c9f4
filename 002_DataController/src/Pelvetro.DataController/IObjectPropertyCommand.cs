/*
 * A container command that also exposes its object module item and property.
 */
using Pelvetro.VisualDisplay;
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public interface IObjectPropertyCommand: IActionCommand, IActionCommandContainer
    {
        ObjectModuleItem ObjectItem { get; }
        ObjectProperty Property { get; }
    }
}
