/*
 * Extends the document-change contract with access to a member container.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public interface IActionCommandContainer: IActionCommandDocChanged
    {
        MemberContainer Container { get; }
    }
}
