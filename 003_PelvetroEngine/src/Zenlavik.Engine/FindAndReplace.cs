/*
 * Tracks whether a find-and-replace run is still in progress or complete.
 */
namespace Zenlavik.Engine
{
    public enum FindAndReplaceStatus
    {
        InProgress = 0,
        Complete,
    }
}
