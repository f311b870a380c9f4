/*
 * A notification that a container's unit tests ran, carrying the elapsed time in milliseconds.
 * Fractions are dropped, so 1234.9 becomes 1234 ms.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System;

namespace Pelvetro.WPF
{
    public class NotifyRunUnitTestsFromModule : NotifyCommand
    {
        public MemberContainer Container;
        public TimeSpan ElapsedTime;
        public NotifyRunUnitTestsFromModule(MemberContainer container, double elapsed) : base(ActionCommandType.RunUnitTests)
        {
            Container = container;
            ElapsedTime = new TimeSpan(0, 0, 0, 0, (int)elapsed);
        }
    }
}
