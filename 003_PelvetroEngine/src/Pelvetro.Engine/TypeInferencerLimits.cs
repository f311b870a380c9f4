/*
 * A one-shot timer sets a Timeout flag that callers poll, and Stop cancels it if it has not yet
 * fired. TypeInferencerLimits counts inference steps and reports when a step ceiling is reached,
 * alongside fixed size and order bounds.
 */
using System.Threading;
using System.Timers;

namespace Pelvetro.Engine
{
    public class SymTimeout
    {
        private readonly System.Timers.Timer timer;

        public bool Timeout { get; private set; }

        public SymTimeout(double limit)
        {
            timer = new System.Timers.Timer(limit);
            // With AutoReset false the Elapsed handler runs at most once, on a thread-pool thread,
            // so the flag is written from another thread.
            timer.Elapsed += new System.Timers.ElapsedEventHandler(TimeoutElapsed);
            timer.AutoReset = false;
            timer.Start();
        }

        private void TimeoutElapsed(object sender, ElapsedEventArgs e)
        {
            Timeout = true;
        }

        public void Stop()
        {
            timer.Stop();
        }
    }

    public class TypeInferencerLimits
    {
        public int MaxOrderSubstitutionFound;
        public int MaxNodeSizeFound;
        public int OrderSubstitutionCount;
        private int currentStepIndex = 0;
        public static int MaxOrderSubstitution
        {
            get { return 24; }
        }

        public static int MaxNodeSize
        {
            get { return 100; }
        }

        public int DoneStepIndex { get; set; } = -1;

        public static int MaxStepIndex
        {
            get { return 1000; }
        }

        public int CurrentStepIndex => currentStepIndex;

        public double Timeout = 4000;

        public bool HitLimit
        {
            get
            {
                // A DoneStepIndex above zero replaces the default ceiling of 1000: with
                // DoneStepIndex 50, HitLimit turns true after 50 calls to Step. Zero and the
                // default -1 both fall back to MaxStepIndex.
                if (DoneStepIndex > 0)
                    return currentStepIndex >= DoneStepIndex;
                return currentStepIndex >= MaxStepIndex;
            }
        }

        public TypeInferencerLimits()
        {
        }

        public bool ErrorLimitHit
        { get { return false; } }

        public void Step()
        {
            currentStepIndex++;
        }
    }
}
