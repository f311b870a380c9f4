
namespace Pelvetro.Engine
{
    /// <summary>
    /// Class that captures the processing time and solution found
    /// </summary>
    public class TypeInferenceStatistics
    {
        readonly DateTime start;
        readonly long initialAddCount;

        /// <summary>
        /// The name to use for the total processing time
        /// </summary>
        static public readonly string TotalName = "Total";

        /// <summary>
        /// The total time for type inferencing.
        /// </summary>
        public double TotalMilliseconds;

        /// <summary>
        /// The expression that was type inferenced.
        /// </summary>
        public MathInfo Expression;

        /// <summary>
        /// Sequence number.
        /// </summary>
        public int InferenceNumber;

        /// <summary>
        /// Count of calls, with differing parameters, observed during inferencing
        /// </summary>
        public long FunctionCallCount;

        /// <summary>
        /// Constructor that records the start time.
        /// </summary>
        /// <param name="expr"></param>
        public TypeInferenceStatistics(MathInfo expr)
        {
            // The count snapshot lets Done report only the entries added during this inference.
            start = DateTime.Now;
            Expression = expr;
            InferenceNumber = 0;
            initialAddCount = TypeInferencer.CacheAddCount;
        }

        /// <summary>
        /// Compute the time from constructor.
        /// </summary>
        public void Done()
        {
            // Wall-clock time between construction and Done. Calling Done again overwrites both
            // values.
            TotalMilliseconds = (DateTime.Now - start).TotalMilliseconds;
            // Growth of the count since construction. For example, 120 at start and 135 at Done
            // gives 15. A cache clear in between can make it negative.
            FunctionCallCount = TypeInferencer.CacheAddCount - initialAddCount;
        }

        /// <summary>
        /// Standard ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"{TotalMilliseconds} mSec, {Expression.ToString()} solutions";
        }
    }
}
