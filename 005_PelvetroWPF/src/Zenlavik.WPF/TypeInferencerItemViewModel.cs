/*
 * Exposes a wrapped TypeInferencerItemContent as read-only properties that read through to it on
 * each get; only the time is reformatted, as text.
 */
namespace Zenlavik.WPF
{
    // View model of an entry of the Type Inferencer View
    public class TypeInferencerItemViewModel : ViewModelBase
    {
        private readonly TypeInferencerItemContent content;

        public override ContentBase Content => content;

        /// <summary>
        /// F1 rounds to one decimal in the current culture, so 12.345 gives "12.3 ms".
        /// </summary>
        public string TotalMilliseconds => content.TotalMilliseconds.ToString("F1") + " ms";

        public int InferenceNumber => content.InferenceNumber;

        public long FunctionCallCount => content.FunctionCallCount;

        public string Expression => content.ExpressionText;

        public TypeInferencerItemViewModel(TypeInferencerItemContent content)
        {
            this.content = content;
        }
    }
}
