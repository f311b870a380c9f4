/*
 * Tracks tasks currently in process in one list shared across threads under a single lock.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
	public class ThreadedTaskValidator
    {
        private readonly int threadCount;
        private readonly object lockObj = new();
        private readonly List<ISymTask> inProcessTaskList = [];
        
        /// <summary>
        /// Copies under the lock so callers can enumerate while other threads change the list.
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
                // Removes one matching entry; a task added twice needs two calls.
                inProcessTaskList.Remove(task);
            }
        }
    }
}
