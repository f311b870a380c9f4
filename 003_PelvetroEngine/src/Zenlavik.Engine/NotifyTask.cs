/*
 * A task that can also be notified about another task.
 */
namespace Zenlavik.Engine
{
    public interface INotifyTask : ISymTask
    {
        void Notify(ISymTask task);
    }
}
