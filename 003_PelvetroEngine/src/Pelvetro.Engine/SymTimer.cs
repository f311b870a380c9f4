/*
 * Measures time against one static stopwatch in SymTimer, which keeps a separate SymTimerList for
 * each thread in a ConcurrentDictionary keyed by thread id. A NamedTimer records one span plus how
 * many named timers its list held at start and at stop. A TotalTimer, looked up by name, adds up
 * time and counts starts over repeated Start and Stop pairs. Each Start overwrites the stored
 * start time, so Stop measures from the latest Start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Pelvetro.Engine;

public abstract class SymTimerBase
{
    /// <summary>
    /// Created only when the first line is added; ToLogString returns the header alone while it is
    /// null.
    /// </summary>
    private List<string> logs;
    protected double startTime;
    protected bool running;
    public double Elapsed;

    public string Name { get; protected set; }

    public void AddLog(string logText)
    {
        if (logs == null)
        {
            logs = new List<string>();
        }

        logs.Add(logText);
    }

    protected virtual string GetMainLogString()
    {
        return string.Format("{0}, {1}, {2}", Name, Elapsed.ToString("F4"), startTime);
    }

    /// <summary>
    /// Example: Name "Parse" with one added line "ok" yields the header line followed by "Parse -
    /// ok", each ending in a newline.
    /// </summary>
    public string ToLogString()
    {
        var header = GetMainLogString();
        if (logs != null)
        {
            var sb = new StringBuilder();
            sb.AppendLine(header);
            foreach (var log in logs)
            {
                sb.AppendLine(string.Format("{0} - {1}", Name, log));
            }

            return sb.ToString();
        }

        return header;
    }
}

/// <summary>
/// Example: Start at 100 ms, Stop at 130, Start at 200, Stop at 205 leaves Elapsed 35 and Count 2.
/// </summary>
public class TotalTimer : SymTimerBase
{
    public int Count { get; protected set; }

    /// <summary>
    /// Resets the totals only; the name and last start time stay.
    /// </summary>
    public void Clear()
    {
        Count = 0;
        Elapsed = 0;
    }

    public void Start()
    {
        startTime = SymTimer.CurrentMilliseconds;
        Count++;
    }

    public void Stop()
    {
        Elapsed += SymTimer.CurrentMilliseconds - startTime;
    }

    public override string ToString()
    {
        return string.Format("TotalTimer: {0} - {1} mSec, Count = {2}", Name, Elapsed.ToString("F4"), Count);
    }
}

public class NamedTimer : SymTimerBase
{
    /// <summary>
    /// Copies of the list's Index at Start and Stop, so their difference is the number of named
    /// timers added to the list in between.
    /// </summary>
    public int StartIndex, StopIndex;

    public SymTimerList TimerList;

    public NamedTimer(string timerName)
    {
        Name = timerName;
    }

    public void Start()
    {
        if (TimerList != null)
        {
            StartIndex = TimerList.Index;
        }

        startTime = SymTimer.CurrentMilliseconds;
    }

    public void Stop()
    {
        if (TimerList != null)
        {
            StopIndex = TimerList.Index;
        }

        Elapsed += SymTimer.CurrentMilliseconds - startTime;
    }

    protected override string GetMainLogString()
    {
        return string.Format("{0}, {1}, {2}, {3}, {4}", Name, Elapsed.ToString("F4"), startTime, StartIndex, StopIndex);
    }

    public override string ToString()
    {
        // Start time is shown in seconds, while Elapsed stays in milliseconds.
        var runTime = startTime / 1000;
        return string.Format("NamedTimer: {0} - {1}, , Start time = {2}, StartIndex = {3}, StopIndex = {4}", Name, Elapsed.ToString("F2"), runTime.ToString("F2"), StartIndex, StopIndex);
    }
}

public class SymTimerList
{
    /// <summary>
    /// When false, Start still returns a running timer linked to this list but does not add it, so
    /// it is absent from Index, IndexOf and RemoveAfter.
    /// </summary>
    public bool Enabled = true;

    public int Index
    {
        get
        {
            return timerList.Count;
        }
    }

    private readonly List<NamedTimer> timerList = new List<NamedTimer>();

    private readonly Dictionary<string, TotalTimer> totalTimers = new Dictionary<string, TotalTimer>();

    public SymTimerList()
    {
    }

    public NamedTimer Start(string timerName)
    {
        var timer = new NamedTimer(timerName);
        if (Enabled)
        {
            timerList.Add(timer);
        }

        timer.TimerList = this;
        timer.Start();
        return timer;
    }

    /// <summary>
    /// Timers are reused by name, so each call adds another start to the same total.
    /// </summary>
    public TotalTimer StartTotal(string timerName)
    {
        if (!totalTimers.ContainsKey(timerName))
        {
            totalTimers.Add(timerName, new TotalTimer());
        }

        var timer = totalTimers[timerName];
        timer.Start();
        return timer;
    }

    public void Delete(NamedTimer timer)
    {
        timerList.Remove(timer);
    }

    public int IndexOf(NamedTimer timer)
    {
        return timerList.IndexOf(timer);
    }

    /// <summary>
    /// Removes the given timer and every one after it; for [A, B, C, D], RemoveAfter(B) leaves [A].
    /// An absent timer changes nothing.
    /// </summary>
    public void RemoveAfter(NamedTimer timer)
    {
        var index = timerList.IndexOf(timer);
        if (index != -1)
        {
            while (timerList.Count > index)
            {
                timerList.RemoveAt(index);
            }
        }
    }

    public void Clear()
    {
        timerList.Clear();
        totalTimers.Clear();
    }

    internal void AddToLog(SymLog log, double minimumElapsed)
    {
        foreach (var t in this.timerList)
        {
            var elapsed = t.Elapsed;
        }
    }
}

public static class SymTimer
{
    private static readonly Stopwatch watch;

    public static double CurrentMilliseconds
    {
        get
        {
            return watch.Elapsed.TotalMilliseconds;
        }
    }

    public static ConcurrentDictionary<int, SymTimerList> TimerLists { get; }

    static SymTimer()
    {
        watch = new Stopwatch();
        TimerLists = new ConcurrentDictionary<int, SymTimerList>();
        watch.Start();
    }

    private static SymTimerList GetTimers()
    {
        var threadId = Environment.CurrentManagedThreadId;
        // GetOrAdd gives each thread its own list, so the static methods below act only on the
        // calling thread's timers.
        return TimerLists.GetOrAdd(threadId, a => new SymTimerList());
    }

    public static void SetEnable(bool enable)
    {
        GetTimers().Enabled = enable;
    }

    public static TotalTimer StartTotal(string timerName)
    {
        return GetTimers().StartTotal(timerName);
    }

    public static NamedTimer Start(string timerName)
    {
        return GetTimers().Start(timerName);
    }

    public static void Delete(NamedTimer timer)
    {
        GetTimers().Delete(timer);
    }

    public static void RemoveAfter(NamedTimer timer)
    {
        GetTimers().RemoveAfter(timer);
    }

    /// <summary>
    /// Restarts the shared clock at zero and clears the lists of all threads, not only the
    /// caller's.
    /// </summary>
    public static void ClearAll()
    {
        watch.Restart();
        foreach (var item in TimerLists.Values)
        {
            item.Clear();
        }
    }
}
