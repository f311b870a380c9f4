/*
 * Runs ISymTask work items on three background worker threads, which start when the class is first
 * used. Callers add a task to one of three queues and signal a shared AutoResetEvent. A woken
 * worker drains the queues, taking from the prioritized queue first, then standard, then
 * background, and processes only tasks still in the Queued status before notifying their
 * NotifyTask. Run lets a caller drain the queues on its own thread instead, and Shutdown cancels
 * queued tasks so idle workers leave their loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Zenlavik.Engine
{
    /// <summary>
    /// Per-worker state. Running is set before a task is processed and cleared once the worker
    /// finds every queue empty.
    /// </summary>
    public class ThreadStatus
    {
        public bool Running;
        public Thread CurrentThread;
    }

    public static class ThreadedTaskProcessor
    {
        /// <summary>
        /// Stack size in bytes, 64 MiB, given to each worker thread; this is larger than the
        /// default thread stack.
        /// </summary>
        private const int maxStackSize = 67108864;
        /// <summary>
        /// The next value NextID returns; the first call gives 3.
        /// </summary>
        static int id = 3;
        /// <summary>
        /// Wake-up signal shared by all workers. Being an AutoResetEvent, each Set releases a
        /// single waiting thread.
        /// </summary>
        static readonly AutoResetEvent threadEvent = new AutoResetEvent(false);
        /// <summary>
        /// Passed to every task's Process call; it stays null unless a caller assigns it.
        /// </summary>
        public static SynchronizationContext UIContext;
        /// <summary>
        /// Cleared by Shutdown; workers test it to leave DoWork's loop.
        /// </summary>
        static bool appRunning = true;

        private static readonly ConcurrentQueue<ISymTask> prioritizedItemQueue = new ConcurrentQueue<ISymTask>();
        private static readonly ConcurrentQueue<ISymTask> standardItemQueue = new ConcurrentQueue<ISymTask>();
        private static readonly ConcurrentQueue<ISymTask> backgroundItemQueue = new ConcurrentQueue<ISymTask>();
        private static readonly List<ThreadStatus> threadList = new List<ThreadStatus>();
        private static readonly int threadCount = 3;

        [DllImport("kernel32.dll")]
        private static extern void GetCurrentThreadStackLimits(out uint lowLimit, out uint highLimit);

        /// <summary>
        /// Runs once, on first use of the class, so merely calling AddItem or Run also starts the
        /// three workers.
        /// </summary>
        static ThreadedTaskProcessor()
        {
            StartThreads();
        }

        private static void StartThreads()
        {
            appRunning = true;
            // Cancels anything already queued before the workers start.
            Clear();
            threadList.Clear();
            for (int i = 1; i <= threadCount; i++)
            {
                ThreadStatus thread = new ThreadStatus() {
                    CurrentThread = new Thread(new ParameterizedThreadStart(DoWork), maxStackSize) {
                        Name = "TaskThread" + i.ToString(), IsBackground = true } };
                // Each worker receives its own ThreadStatus as the start argument, and DoWork
                // reads it back from that argument.
                thread.CurrentThread.Start(thread);
                threadList.Add(thread);
            }
        }

        /// <summary>
        /// Returns the current value and then increments it.
        /// </summary>
        public static int NextID()
        {
            return id++;
        }

        /// <summary>
        /// The task is enqueued before Set, so the worker that wakes finds it.
        /// </summary>
        public static void AddItem(ISymTask item, ThreadedTaskProcessorQueue whichQueue)
        {
            GetQueue(whichQueue).Enqueue(item);
            threadEvent.Set();
        }

        private static ConcurrentQueue<ISymTask> GetQueue(ThreadedTaskProcessorQueue whichQueue)
        {
            switch (whichQueue)
            {
                case ThreadedTaskProcessorQueue.Prioritized:
                    return prioritizedItemQueue;
                case ThreadedTaskProcessorQueue.Standard:
                    return standardItemQueue;
                case ThreadedTaskProcessorQueue.Background:
                    return backgroundItemQueue;
            }
            // Reached for any enum value other than the three queues.
            throw new ArgumentOutOfRangeException(nameof(whichQueue));
        }

        /// <summary>
        /// Clear cancels the queued tasks but leaves them in place. The single Set wakes one
        /// waiting worker, and DoWork sets the event again when it sees appRunning false, so the
        /// wake-up passes from worker to worker.
        /// </summary>
        public static void Shutdown()
        {
            Clear();
            appRunning = false;
            threadEvent.Set();
            // idle threads end on appRunning; .NET has no Thread.Abort, so a thread still running a task
            // is a background thread and ends with the program
            threadList.Clear();
        }

        /// <summary>
        /// Only calls Cancel on each queued task. Tasks stay queued and are dequeued later;
        /// ProcessTasks skips any whose Status is not Queued.
        /// </summary>
        public static void Clear()
        {
            foreach (var task in prioritizedItemQueue)
            {
                task.Cancel();
            }
            foreach (var task in standardItemQueue)
            {
                task.Cancel();
            }
            foreach (var task in backgroundItemQueue)
            {
                task.Cancel();
            }
        }

        /// <summary>
        /// Drains the queues on the caller's thread and returns as soon as all three are empty,
        /// without waiting for new items.
        /// </summary>
        public static void Run()
        {
            // to be called externally, typically from console programs
            ThreadStatus thread = new ThreadStatus();
            ProcessTasks(thread);
        }

        private static void DoWork(object param)
        {
            if (param is ThreadStatus thread)
            {
                while (appRunning)
                {
                    threadEvent.WaitOne();
                    // One Set releases only one waiter, so when more than one prioritized or
                    // standard item is waiting, the event is set again to wake another worker.
                    // Background items are not counted. During shutdown, the same call passes the
                    // wake-up on.
                    if (!appRunning || (prioritizedItemQueue.Count + standardItemQueue.Count) > 1)
                    {
                        threadEvent.Set();
                    }
                    ProcessTasks(thread);
                }
            }
        }

        /// <summary>
        /// Dequeues and runs tasks until all three queues are empty. Strict priority means
        /// background tasks run only while the other two queues are empty.
        /// </summary>
        private static void ProcessTasks(ThreadStatus thread)
        {
            bool done = false;
            while (!done)
            {
                ISymTask task;
                prioritizedItemQueue.TryDequeue(out task);
                if (task == null)
                {
                    standardItemQueue.TryDequeue(out task);
                }
                if (task == null)
                {
                    backgroundItemQueue.TryDequeue(out task);
                }

                if (task == null)
                {
                    done = true;
                    thread.Running = false;
                    if (appRunning)
                    {
                        // Reset clears any pending signal, and the queues are then checked once
                        // more. If an item arrived after the failed dequeues, done becomes false
                        // and the loop picks that item up, instead of leaving it until the next
                        // Set.
                        threadEvent.Reset(); // cause thread to wait
                        done = prioritizedItemQueue.IsEmpty && standardItemQueue.IsEmpty && backgroundItemQueue.IsEmpty;
                    }
                }
                else
                {
                    // A task that is no longer Queued, for example one cancelled by Clear, is
                    // dropped without being processed or notified.
                    if (task.Status == SymTaskStatus.Queued)
                    {
                        thread.Running = true;
                        task.Process(UIContext);
                        task.NotifyTask?.Notify(task);
                    }
                }
            }
        }
    }
}
