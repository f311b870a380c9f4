/*
 * Tracks in-progress tasks in a lock-guarded list: a task is added when it starts, ended when it
 * finishes, and readers get a snapshot.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    public class ThreadedTaskValidator
    {
        private readonly object lockObj = new object();
        private readonly int threadCount;
        private readonly List<ISymTask> inProcessTaskList = new List<ISymTask>();
        /// <summary>
        /// Copies the list under the lock, so enumerating it is unaffected by concurrent adds or
        /// ends.
        /// </summary>
        public IEnumerable<ISymTask> InProcessTasks { get { lock (lockObj) { return new List<ISymTask>(inProcessTaskList); } } }
        public ThreadedTaskValidator(int threadCount)
        {
            this.threadCount = threadCount;
        }

        public void AddTask(ISymTask task)
        {
            lock (lockObj)
            {
                inProcessTaskList.Add(task);
            }
        }

        public void EndTask(ISymTask task)
        {
            lock (lockObj)
            {
                // Removes only the first matching entry; ending a task that isn't listed does
                // nothing.
                inProcessTaskList.Remove(task);
            }
        }

    }
}
