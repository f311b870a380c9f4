/*
 * Notifications sent from the test runner: one for a single container's run, which shares the
 * RunUnitTests type with the module notification, and one for running all tests.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class NotifyRunUnitTestsFromRunner : NotifyCommand
    {
        public MemberContainer Container;
        public NotifyRunUnitTestsFromRunner(MemberContainer container) : base(ActionCommandType.RunUnitTests)
        {
            Container = container;
        }
    }

    public class NotifyRunAllUnitTestsFromRunner : NotifyCommand
    {
        public NotifyRunAllUnitTestsFromRunner() : base(ActionCommandType.RunAllUnitTestsFromRunner)
        {
        }
    }
}
