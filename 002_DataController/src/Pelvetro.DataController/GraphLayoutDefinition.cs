/*
 * Reads plot padding and axis-label offsets from a one-parameter property expression. Padding is a
 * single property with four positional arguments, read in the order left, top, right, bottom. Each
 * argument found is converted to a real, and a missing argument leaves its field null. Any other
 * parameter count leaves every field null.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    internal class GraphLayoutDefinition : GraphDefinitionBase
    {
        public double? Left = null;
        public double? Right = null;
        public double? Top = null;
        public double? Bottom = null;
        public double? LabelXOffset = null;
        public double? LabelYOffset = null;

        public GraphLayoutDefinition(MathInfo layoutExpr, ITypeComparer typeComparer) : base(typeComparer)
        {
            if (layoutExpr.ParameterCount == 1)
            {
                BuildProperties(layoutExpr.Parameter(1));
            }
        }

        protected override void BuildProperties(MathInfo properties)
        {
            // Arguments are indexed left, top, right, bottom, so padding arguments 10, 20, 30, 40
            // give Left 10, Top 20, Right 30 and Bottom 40.
            MathInfo? leftPadding = GetGraphProperty(NamesGraph.Padding, properties, 1);
            if (leftPadding != null)
            {
                // GetReal's result is stored with no fallback, so a value it cannot resolve stays
                // null here instead of becoming 0 as it does in the point builders.
                Left = MathCommon.GetReal(new MathOnlyObj(leftPadding));
            }
            MathInfo? topPadding = GetGraphProperty(NamesGraph.Padding, properties, 2);
            if (topPadding != null)
            {
                Top = MathCommon.GetReal(new MathOnlyObj(topPadding));
            }
            MathInfo? rightPadding = GetGraphProperty(NamesGraph.Padding, properties, 3);
            if (rightPadding != null)
            {
                Right = MathCommon.GetReal(new MathOnlyObj(rightPadding));
            }
            MathInfo? bottomPadding = GetGraphProperty(NamesGraph.Padding, properties, 4);
            if (bottomPadding != null)
            {
                Bottom = MathCommon.GetReal(new MathOnlyObj(bottomPadding));
            }
            // The label offsets are looked up without an argument index and are converted the same
            // way as the padding values.
            MathInfo? labelXOffset = GetGraphProperty(NamesGraph.LabelXOffset, properties);
            if (labelXOffset != null)
            {
                LabelXOffset = MathCommon.GetReal(new MathOnlyObj(labelXOffset));
            }
            MathInfo? labelYOffset = GetGraphProperty(NamesGraph.LabelYOffset, properties);
            if (labelYOffset != null)
            {
                LabelYOffset = MathCommon.GetReal(new MathOnlyObj(labelYOffset));
            }
        }
    }
}
