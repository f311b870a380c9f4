/*
 * Bounds type inference both by elapsed time and by a count of steps. SymTimeout sets a flag once
 * when a timer fires. TypeInferencerLimits counts steps against DoneStepIndex or, when that is
 * unset, MaxStepIndex. TypeInferenceConfig combines the two: call SetTimeout before inference,
 * Step for each step, Done to test whether to stop, and ClearTimeout afterwards.
 */
using System;
using System.Threading;

using Pelvetro;

namespace Zenlavik.Engine
{

    public class SymTimeout
    {
        private readonly System.Timers.Timer timer;
        public bool Timeout { get; private set; }
        public SymTimeout(double limit)
        {
            // System.Timers.Timer takes its interval in milliseconds, so the default Timeout of
            // 4000 is 4 seconds. With AutoReset false the timer fires only once.
            timer = new System.Timers.Timer(limit);
            timer.Elapsed += TimeoutElapsed;
            timer.AutoReset = false;
            timer.Start();
        }
        private void TimeoutElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so this flag is set from a thread other
            // than the one polling it.
            Timeout = true;
        }
        public void Stop()
        {
            timer.Stop();
        }
    }

    public class TypeInferencerLimits
    {
        /// <summary>
        /// A value of -1 means no explicit stop index. HitLimit treats 0 the same way, because it
        /// only uses values above 0.
        /// </summary>
        public int DoneStepIndex { get; set; } = -1;
        public double Timeout = 4000;

        public int MaxOrderSubstitutionFound;
        public int MaxNodeSizeFound;
        public int OrderSubstitutionCount;

        private int currentStepIndex;

        public static int MaxOrderSubstitution { get { return 24; } }
        public static int MaxNodeSize { get { return 100; } }
        public static int MaxStepIndex { get { return 1000; } }

        public int CurrentStepIndex { get { return currentStepIndex; } }
        public bool HitLimit
        {
            get
            {
                // Example: with DoneStepIndex 5, HitLimit becomes true after five Step calls. Left
                // at -1, it becomes true only after 1000 Step calls.
                if (DoneStepIndex > 0)
                {
                    return (currentStepIndex >= DoneStepIndex);
                }
                else
                {
                    return (currentStepIndex >= MaxStepIndex);
                }
            }
        }
        public bool ErrorLimitHit
        {
            get
            {
                return false;
            }
        }
        public void Step()
        {
            currentStepIndex++;
        }
    }

    public class TypeInferenceConfig
    {
        private SymTimeout timeout;
        /// <summary>
        /// False when no timer has been set.
        /// </summary>
        public bool Timeout => timeout?.Timeout == true;
        public TypeInferenceProcessing LastProcessing { get; }
        public TypeInferencerLimits Limits = new TypeInferencerLimits();
        public MathInfo RequiredType { get; } = Predefined.TypeObject;

        public TypeInferenceConfig()
        {
        }
        /// <summary>
        /// Copies only LastProcessing and RequiredType. The copy gets fresh Limits and no running
        /// timer.
        /// </summary>
        public TypeInferenceConfig(TypeInferenceConfig originalConfig) 
        {
            LastProcessing = originalConfig.LastProcessing;
            RequiredType = originalConfig.RequiredType;
        }
        public TypeInferenceConfig(MathInfo requiredType, TypeInferenceProcessing processing = TypeInferenceProcessing.All)
        {
            // A null requiredType keeps the default, TypeObject.
            if (requiredType != null)
            {
                RequiredType = requiredType;
            }
            LastProcessing = processing;
        }
        public void SetTimeout()
        {
            timeout = new SymTimeout(Limits.Timeout);
        }
        public void ClearTimeout()
        {
            if (timeout != null)
            {
                timeout.Stop();
                timeout = null;
            }
        }
        internal bool Done()
        {
            if ((timeout != null) && timeout.Timeout)
            {
                return true;
            }
            return Limits.HitLimit;
        }
        /// <summary>
        /// With no explicit stop index, reaching the LastProcessing stage ends inference at once.
        /// Otherwise the timeout and the step limit decide.
        /// </summary>
        internal bool Done(TypeInferenceProcessing whichProcessing)
        {
            if ((Limits.DoneStepIndex < 0) && (whichProcessing == LastProcessing))
            {
                return true;
            }
            if (Done())
            {
                return true;
            }
            return false;
        }
        internal void Step()
        {
            Limits.Step();
        }
        public override string ToString()
        {
            return String.Format("TypeInferencerConfig - ({0})", Limits.CurrentStepIndex);
        }
    }
}
