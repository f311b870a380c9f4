/*
 * Status and processing-mode values for action commands, with no behavior attached.
 */
namespace Zenlavik.Engine
{
    public enum ActionCommandProcessing { Execute, Notification}
    public enum ActionCommandStatus { Pending, Success, Cancelled, Error, Deferred, DeferredExternal }
}
