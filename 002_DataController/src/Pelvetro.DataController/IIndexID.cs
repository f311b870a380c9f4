/*
 * Exposes four integer index IDs: type, notation, style and namespace.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public interface IIndexID
    {
        int TypeIndexID { get; }
        int NotationIndexID { get; }
        int StyleIndexID { get; }
        int NamespaceIndexID { get; }
    }
}
