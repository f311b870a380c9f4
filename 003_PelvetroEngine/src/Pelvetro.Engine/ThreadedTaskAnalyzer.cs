/*
 * Static collector of tasks for timing analysis. AddTask and AddOtherTask append under a lock on
 * each list, SlowestTasks returns up to 50 processed tasks by descending Elapsed, and Clear
 * empties both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Pelvetro.Engine
{
    public static class ThreadedTaskAnalyzer
    {
        private static readonly List<ISymTask> processedTaskList = new List<ISymTask>();
        private static readonly List<ISymTask> otherTaskList = new List<ISymTask>();
        public static void AddTask(ISymTask task)
        {
            ArgumentNullException.ThrowIfNull(task);

            lock (processedTaskList)
            {
                processedTaskList.Add(task);
            }
        }

        public static void AddOtherTask(ISymTask task)
        {
            lock (otherTaskList)
            {
                otherTaskList.Add(task);
            }
        }

        public static IEnumerable<ISymTask> SlowestTasks()
        {
            // Lazy query, evaluated against the list as it is when enumerated.
            return processedTaskList.OrderByDescending(t => t.Elapsed).Take(50);
        }

        public static XElement ToXml()
        {
            // Returns only the root element, without the list contents.
            return new XElement("ThreadedTaskAnalyzer");
        }

        public static void Clear()
        {
            processedTaskList.Clear();
            otherTaskList.Clear();
        }

    }

}
