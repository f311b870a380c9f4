/*
 * Wraps an action with a WPF dispatcher priority and tracks its progress from New to Running to
 * Completed, so a caller can queue it and later check how far it got.
 */
using System;
using Zenlavik.Engine;
using Zenlavik.WPF;

namespace Zenlavik.WPF {
  public enum DispatcherStatus {
    New,        
    Running,    
    Completed   
  }

  public class DispatcherUpdate {
    private readonly Action processMethod;

    public DispatcherStatus Status { get; private set; }
    public readonly System.Windows.Threading.DispatcherPriority Priority;

    public DispatcherUpdate(System.Windows.Threading.DispatcherPriority priority, Action process) {
      Priority                          = priority;
      processMethod                     = process;
    }

    public void Process() {
      // Status becomes Completed only after the action returns, so an action that throws leaves it
      // at Running.
      Status                            = DispatcherStatus.Running;

      processMethod();
      Status                            = DispatcherStatus.Completed;
    }
  }
}
