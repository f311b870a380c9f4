/*
 * Queue priorities for the threaded task processor, plus its running-or-empty status.
 */
namespace Zenlavik.Engine
{
    public enum ThreadedTaskProcessorQueue
    {
        Prioritized = 0,
        Standard,
        Background,
    }

    public enum ThreadedTaskProcessorStatus
    {
        Running = 0,
        Empty,
    }
}
