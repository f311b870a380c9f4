/*
 * Load state of a reference; NotLoaded is zero, the default.
 */
namespace Zenlavik.Engine
{
    public enum ReferenceStatus
    {
        NotLoaded = 0,
        Loaded,
        Missing,
    }
}
