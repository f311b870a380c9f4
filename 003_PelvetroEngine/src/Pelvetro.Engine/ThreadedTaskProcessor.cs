using System.Collections.Concurrent;

namespace Pelvetro.Engine
{
    /// <summary>
    /// Three worker threads drain three shared queues in priority order. A single AutoResetEvent
    /// wakes them.
    /// </summary>
    public static class ThreadedTaskProcessor
    {
        /// <summary>
        /// 64 MiB stack per worker (64 × 1024 × 1024).
        /// </summary>
        private const int maxStackSize = 67108864;

        private static int id = 3;

        // Wakeup signal
        private static readonly AutoResetEvent threadEvent = new(false);

        // UI thread for legacy
        public static SynchronizationContext UIContext = null;

        // Is app running
        private static bool appRunning = true;


        #region Queues

        // Queue for time critical items done by threads
        private static readonly ConcurrentQueue<ISymTask> prioritizedItemQueue = new ();

        // Queue for standard items done by threads
        private static readonly ConcurrentQueue<ISymTask> standardItemQueue = new();

        // Queue for non-time critical, but calcuation intense tasks to be done by the threads. Useful if users like to do background parsing
        private static readonly ConcurrentQueue<ISymTask> backgroundItemQueue = new();

        #endregion

        private static readonly List<ThreadStatus> threadList = [];
        private static readonly int threadCount = 3;

        /// <summary>
        /// The static constructor starts the workers the first time any member is touched, so
        /// threads exist before the first AddItem.
        /// </summary>
        static ThreadedTaskProcessor()
        {
            StartThreads();
        }

        private static void StartThreads()
        {
            appRunning = true;
            Clear();
            threadList.Clear();

            for (int i = 1; i <= threadCount; i++)
            {
                ThreadStatus thread = new ()
                {
                    CurrentThread = new(DoWork, maxStackSize) { Name = "TaskThread" + i.ToString() }
                };

                // The ThreadStatus goes in as the start parameter. DoWork does nothing for any
                // other object.
                thread.CurrentThread.Start(thread);

                threadList.Add(thread);
            }
        }

        public static int NextID()
        {
            return ThreadedTaskProcessor.id++;
        }

        public static void AddItem(ISymTask item, ThreadedTaskProcessorQueue whichQueue)
        {
            // Enqueue before Set, so a woken thread finds the item.
            GetQueue(whichQueue).Enqueue(item);
            threadEvent.Set();
        }

        private static ConcurrentQueue<ISymTask> GetQueue(ThreadedTaskProcessorQueue whichQueue)
        {
            // Values outside the three named queues throw NotImplementedException.
            return whichQueue switch
            {
                ThreadedTaskProcessorQueue.Prioritized => prioritizedItemQueue,
                ThreadedTaskProcessorQueue.Standard => standardItemQueue,
                ThreadedTaskProcessorQueue.Background => backgroundItemQueue,
                _ => throw new NotImplementedException(),
            };
        }

        /// <summary>
        /// Queued items are cancelled first. The flag is then cleared and the event set, so a
        /// waiting worker wakes, sees appRunning false and passes the wake on.
        /// </summary>
        public static void Shutdown()
        {
            Clear();
            
            appRunning = false;
            threadEvent.Set();
            threadList.Clear();
        }

        /// <summary>
        /// Items stay in their queues. ProcessTasks later dequeues them and runs only those whose
        /// Status is still Queued.
        /// </summary>
        public static void Clear()
        {
            foreach (var item in prioritizedItemQueue)
            {
                item.Cancel();
            }

            foreach (var item in standardItemQueue)
            {
                item.Cancel();
            }

            foreach (var item in backgroundItemQueue)
            {
                item.Cancel();
            }
        }

        /// <summary>
        /// Drains every queue on the calling thread with a throwaway ThreadStatus and returns once
        /// all are empty.
        /// </summary>
        public static void Run()
        {
            ProcessTasks(new ThreadStatus());
        }

        private static void DoWork(object param)
        {
            if (param is ThreadStatus thread)
            {
                // Keep going for the life of the app
                while (appRunning)
                {
                    // Wait for signal
                    threadEvent.WaitOne();

                    // If there is more than 1 item in the queues, wake another thread
                    if (!appRunning || prioritizedItemQueue.Count + standardItemQueue.Count > 1)
                    {
                        // An AutoResetEvent releases one waiter per Set. Chaining it here wakes
                        // every worker in turn on shutdown, and brings in a helper when more than
                        // one item is waiting. The background queue is not counted.
                        threadEvent.Set();
                    }

                    ProcessTasks(thread);
                }
            }
        }

        /// <summary>
        /// The prioritized, standard, background order is checked again for every item, so a newly
        /// queued prioritized item goes ahead of waiting background work.
        /// </summary>
        private static void ProcessTasks(ThreadStatus thread)
        {
            bool allProcessed = false;

            while (!allProcessed)
            {
                // Grab the next item, to be worked on in this thread

                #region Grab Item to Work On

                prioritizedItemQueue.TryDequeue(out ISymTask item);

                // Process the non time-critical tasks only when no time critical tasks are present
                if (item == null)
                {
                    standardItemQueue.TryDequeue(out item);
                }

                if (item == null)
                {
                    backgroundItemQueue.TryDequeue(out item);
                }

                #endregion

                // No items to work on, reset the thread
                if (item == null)
                {
                    allProcessed = true;
                    thread.Running = false;

                    if (appRunning)
                    {
                        // Reset discards a pending Set. Without the queue check below, an item
                        // whose Set was lost here would wait for the next AddItem.
                        threadEvent.Reset();

                        // Pick up any item queued while the event was being reset
                        if (!prioritizedItemQueue.IsEmpty || !standardItemQueue.IsEmpty || !backgroundItemQueue.IsEmpty)
                        {
                            allProcessed = false;
                        }
                    }
                }
                else // Process the item
                {
                    // Items whose Status is not Queued are dropped here with no Process and no
                    // Notify.
                    if (item.Status == SymTaskStatus.Queued)
                    {
                        thread.Running = true;
                        // UIContext stays null unless the host assigns it.
                        item.Process(UIContext);
                        item.NotifyTask?.Notify(item);
                    }
                }
            }
        }
    }
}
