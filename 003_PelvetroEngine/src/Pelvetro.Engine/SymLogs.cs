/*
 * Keeps one SymLog per log name and thread, plus a stopwatch that supplies the elapsed time
 * stamped on log lines. GetLog returns the existing log for the calling thread and name, creating
 * it on first request. ClearLogs drops all logs and restarts the clock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Pelvetro.Engine;

public static class SymLogs
{
    private static readonly Stopwatch timer;

    private static readonly Dictionary<LogKey, SymLog> logs;

    public static double Elapsed
    {
        get
        {
            // ElapsedMilliseconds is a whole number, so stamps formatted with two decimals always
            // end in .00.
            return timer.ElapsedMilliseconds;
        }
    }

    static SymLogs()
    {
        timer = new Stopwatch();
        logs = new Dictionary<LogKey, SymLog>();
        timer.Start();
    }

    public static SymLog GetLog(string logName)
    {
        var threadId = Environment.CurrentManagedThreadId;
        var key = new LogKey(logName, threadId);
        lock (logs)
        {
            if (!logs.TryGetValue(key, out var log))
            {
                log = new SymLog();

                // Monitor locks are reentrant, so taking the same lock again here does not block.
                lock (logs)
                {
                    logs.Add(key, log);
                }

                return log;
            }

            return log;
        }
    }

    public static IEnumerable<SymLog> GetLogs(string logName)
    {
        lock (logs)
        {
            foreach (var key in logs.Keys)
            {
                if (key.Name == logName)
                {
                    // The lock is held across each yield until enumeration finishes or the
                    // enumerator is disposed.
                    yield return logs[key];
                }
            }
        }
    }

    public static void ClearLogs()
    {
        lock (logs)
        {
            logs.Clear();
        }

        timer.Reset();
        timer.Start();
    }
}
