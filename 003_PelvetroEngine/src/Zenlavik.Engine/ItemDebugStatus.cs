/*
 * Debug status of an item: active, deleted or invalid; Active is the zero default.
 */
namespace Zenlavik.Engine
{
    public enum ItemDebugStatus
    {
        Active = 0,
        Deleted,
        Invalid,
    }
}
