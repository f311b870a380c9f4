/*
 * Holds a running flag and the thread it refers to.
 */
using System.Threading;

namespace Pelvetro.Engine
{
    public class ThreadStatus
    {
        public bool Running = false;
        public Thread CurrentThread;
    }
}
