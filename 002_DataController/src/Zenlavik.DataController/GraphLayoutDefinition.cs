/*
 * Reads padding and label offsets from a layout descriptor whose single argument is a property
 * list. Values are converted with GetReal, so a value that cannot be converted leaves the field
 * null.
 */
using Zenlavik.Engine;

namespace Zenlavik.DataController {
    class GraphLayoutDefinition : GraphDefinitionBase {
        public double? Left;
        public double? Right;
        public double? Top;
        public double? Bottom;

        public double? LabelXOffset;
        public double? LabelYOffset;

        public GraphLayoutDefinition(MathInfo layoutExpr, ITypeComparer typeComparer) : base(typeComparer) {
            if (layoutExpr.ParameterCount == 1) {
                this.BuildProperties(layoutExpr.Parameter(1));
            }
        }

        /// <summary>
        /// Padding arguments are positional in the order left, top, right, bottom, which differs
        /// from the field order. For example, padding values 10, 20, 30, 40 give Left 10, Top 20,
        /// Right 30 and Bottom 40. Missing trailing arguments leave their fields null.
        /// </summary>
        protected override void BuildProperties(MathInfo properties) {
            if (this.GetGraphProperty(NamesGraph.Padding, properties, 1) is MathInfo left) {
                this.Left = MathCommon.GetReal(new MathOnlyObj(left));
            }

            if (this.GetGraphProperty(NamesGraph.Padding, properties, 2) is MathInfo top) {
                this.Top = MathCommon.GetReal(new MathOnlyObj(top));
            }

            if (this.GetGraphProperty(NamesGraph.Padding, properties, 3) is MathInfo right) {
                this.Right = MathCommon.GetReal(new MathOnlyObj(right));
            }

            if (this.GetGraphProperty(NamesGraph.Padding, properties, 4) is MathInfo bottom) {
                this.Bottom = MathCommon.GetReal(new MathOnlyObj(bottom));
            }

            // Each offset reads only the first argument of its property.
            if (this.GetGraphProperty(NamesGraph.LabelXOffset, properties, 1) is MathInfo labelXOffset) {
                this.LabelXOffset = MathCommon.GetReal(new MathOnlyObj(labelXOffset));
            }

            if (this.GetGraphProperty(NamesGraph.LabelYOffset, properties, 1) is MathInfo labelYOffset) {
                this.LabelYOffset = MathCommon.GetReal(new MathOnlyObj(labelYOffset));
            }
        }
    }
}
