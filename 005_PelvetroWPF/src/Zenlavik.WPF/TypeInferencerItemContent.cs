using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    // An entry of the Type Inferencer View: the statistics of one type inferencing of an expression
    // (how long it took, its sequence number and how many function calls were observed)
    public class TypeInferencerItemContent : ContentBase
    {
        /// <summary>
        /// Set once in the constructor. All the other properties read through it.
        /// </summary>
        public TypeInferenceStatistics Statistics { get; }

        public double TotalMilliseconds => Statistics.TotalMilliseconds;

        public int InferenceNumber => Statistics.InferenceNumber;

        public long FunctionCallCount => Statistics.FunctionCallCount;

        /// <summary>
        /// A null Expression gives an empty string, so the view never binds to null.
        /// </summary>
        public string ExpressionText => Statistics.Expression?.ToString() ?? string.Empty;

        public TypeInferencerItemContent(TypeInferenceStatistics statistics, ContentBase parentContent)
            : base(parentContent)
        {
            Statistics = statistics;
            // Statistics is assigned first, because the view model reads its values through this
            // content.
            ViewModel = new TypeInferencerItemViewModel(this);
        }
    }
}
