/*
 * Notification commands that only carry data: requests to run one container's tests or all tests
 * from the runner, and a report of a module's test run with its elapsed time.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System;

namespace Zenlavik.WPF
{
   public class NotifyRunUnitTestsFromRunner : NotifyCommand
   {
      public MemberContainer Container;

      public NotifyRunUnitTestsFromRunner(MemberContainer container) : base(ActionCommandType.NotifyRunUnitTests)
      {
         Container = container;
      }
   }

   public class NotifyRunAllUnitTestsFromRunner : NotifyCommand
   {
      public NotifyRunAllUnitTestsFromRunner() : base(ActionCommandType.NotifyRunAllUnitTests)
      {
      }
   }

   public class NotifyRunUnitTestsFromModule : NotifyCommand
   {
      public MemberContainer Container;
      public TimeSpan ElapsedTime;

      public NotifyRunUnitTestsFromModule(MemberContainer container, double elapsed) : base(ActionCommandType.NotifyRunUnitTestsFromModule)
      {
         Container = container;
         // The int cast drops the fraction toward zero, so 1500.7 becomes 1500 ms, or 1.5 seconds.
         ElapsedTime = new TimeSpan(0, 0, 0, 0, (int)elapsed);
      }
   }
}
