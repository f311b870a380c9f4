/*
 * Collects timestamped log lines for one thread and saves them to a text file; LogKey identifies a
 * log by name and thread id. All logging methods carry Conditional("LOGGING"), so their calls are
 * dropped unless that symbol is defined where they are called. Each line starts with
 * SymLogs.Elapsed in milliseconds, formatted with two decimals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Pelvetro.Engine;

public class SymLog
{
    /// <summary>
    /// Records the thread that created the log, which is the thread SymLogs.GetLog was called on.
    /// </summary>
    public readonly int ThreadId;

    private readonly List<string> log = new List<string>();

    public IEnumerable<string> Log
    {
        get
        {
            return log;
        }
    }

    public SymLog()
    {
        ThreadId = Environment.CurrentManagedThreadId;
    }

    [Conditional("LOGGING")]
    private void Start()
    {
        lock (log)
        {
            log.Add(string.Format("Start Logging: {0}", DateTime.Now));
        }
    }

    [Conditional("LOGGING")]
    public void AddLog(string logStr)
    {
        // Locks the list itself so lines added from several threads do not corrupt it.
        lock (log)
        {
            var elapsed = SymLogs.Elapsed;
            log.Add(elapsed.ToString("F2") + " - " + logStr);
        }
    }

    /// <summary>
    /// The index must lie between zero and the current line count, or List.Insert throws.
    /// </summary>
    [Conditional("LOGGING")]
    public void InsertLog(int index, string logStr)
    {
        lock (log)
        {
            var elapsed = SymLogs.Elapsed;
            log.Insert(index, elapsed.ToString("F2") + " - " + logStr);
        }
    }

    /// <summary>
    /// Writes a header with thread id and total time, then every line; any exception from opening
    /// or writing is caught and ignored.
    /// </summary>
    [Conditional("LOGGING")]
    public void Save(string fileName, bool append = false)
    {
        try
        {
            using (var writer = new StreamWriter(fileName, append))
            {
                writer.WriteLine(string.Format("Log entries on thread: {0}", ThreadId));
                writer.WriteLine(string.Format("Total time: {0}", SymLogs.Elapsed));
                foreach (var item in log)
                {
                    writer.WriteLine(item);
                }
            }
        }
        catch
        {
        }
    }
}

public class LogKey
{
    public string Name;
    public int ThreadID;

    public LogKey(string name, int threadId)
    {
        Name = name;
        ThreadID = threadId;
    }

    /// <summary>
    /// Combines name and thread id; Equals compares the same two fields, so equal keys share a hash
    /// code.
    /// </summary>
    public override int GetHashCode()
    {
        return Name.GetHashCode() + ThreadID * 11551111;
    }

    public override bool Equals(object obj)
    {
        if (obj is LogKey other)
        {
            if (ThreadID != other.ThreadID)
            {
                return false;
            }

            return Name == other.Name;
        }

        return false;
    }
}
