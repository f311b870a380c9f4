/*
 * Process-wide static registry of tasks: AddTask rejects null and appends under a lock on its
 * list, AddOtherTask records into a second list, and Clear empties both. SlowestTasks returns a
 * deferred query over at most 50 recorded tasks, ordered by Elapsed with the longest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zenlavik.Engine
{
	public static class ThreadedTaskAnalyzer
    {
        private static readonly List<ISymTask> processedTaskList = [];
        private static readonly List<ISymTask> otherTaskList = [];
        public static void AddTask(ISymTask task)
        {
            if (task == null) throw new ArgumentNullException();
            lock(processedTaskList) processedTaskList.Add(task);
        }

        public static void AddOtherTask(ISymTask task)
        {
            lock (otherTaskList) otherTaskList.Add(task);
        }

        public static IEnumerable<ISymTask> SlowestTasks()
        {
            return processedTaskList.OrderByDescending(t => t.Elapsed).Take(50);
        }

        public static XElement ToXml() { return new XElement("ThreadedTaskAnalyzer"); }

        public static void Clear() { processedTaskList.Clear();  otherTaskList.Clear(); }
    }
}
