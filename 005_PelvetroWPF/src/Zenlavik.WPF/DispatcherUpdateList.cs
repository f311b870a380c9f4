/*
 * Queues DispatcherUpdate items and runs them on the WPF dispatcher, with one drain chain per
 * priority. Add stores an update and, if its priority has no pending drain, schedules
 * DispatchPriority at that priority. Each drain processes matching updates in insertion order
 * until none remain or its time budget runs out, then reschedules itself so the dispatcher can
 * handle other work.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Zenlavik.Engine;

namespace Zenlavik.WPF {
  public class DispatcherUpdateList {
    /// <summary>
    /// Time budget for one drain, in the units of SymTimer.CurrentMilliseconds.
    /// </summary>
    private const double MAX_DISPATCHER_TIME = 200;

    public void Add(DispatcherUpdate update) {
      lock(list) {
        list.Add(update);
      }
      DispatcherPriority priority = update.Priority;

      // Only an Add for a priority with no active drain schedules one; later adds are picked up by
      // that drain.
      if(!rendering.ContainsKey(priority)) {
        rendering.TryAdd(priority, 0);

        Application.Current?.Dispatcher.BeginInvoke(priority, () => {
          DispatchPriority(priority);
        });
      }
    }

    public void DispatchPriority(DispatcherPriority priority) {
      double startTime                  = SymTimer.CurrentMilliseconds;
      DispatcherUpdate update           = null;
      bool timeExpired                  = false;

      while(!timeExpired) {
        lock(list) {
          update                        = list.FirstOrDefault(item => item.Priority == priority);
        }
        if(update != null) {
          update.Process();

          lock(list) {
            list.Remove(update);
          }
        }
        double elapsed                  = SymTimer.CurrentMilliseconds - startTime;
        // The budget is checked only after an update finishes, so one long Process can overrun it.
        timeExpired =                     update == null || elapsed > MAX_DISPATCHER_TIME;
      }

      // Re-checking under the list lock before clearing the flag means a concurrently added update
      // is either found here or makes Add schedule a new drain.
      lock(list) {
        update                          = list.FirstOrDefault(item => item.Priority == priority);
        if(update == null) {
          rendering.TryRemove(priority, out _);
        }
      }
      if(update != null) {
        Application.Current.Dispatcher.BeginInvoke(priority, () => {
          DispatchPriority(priority);
        });
      }
    }

    private readonly List<DispatcherUpdate> list = new List<DispatcherUpdate>();
    /// <summary>
    /// Only the keys matter, used as a set of priorities with a drain pending.
    /// </summary>
    private readonly ConcurrentDictionary<DispatcherPriority, byte> rendering =
                        new ConcurrentDictionary<DispatcherPriority, byte>();
  }
}
