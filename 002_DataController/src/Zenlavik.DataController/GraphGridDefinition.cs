/*
 * Reads grid settings from a grid descriptor that has one argument, a property list. Every field
 * is nullable and receives whatever the base-class builder returns for its property. With any
 * other argument count nothing is read and all fields stay null.
 */
using System.Windows.Media;
using ScottPlot;
using Zenlavik.Engine;

namespace Zenlavik.DataController {
    class GraphGridDefinition : GraphDefinitionBase {
        public Color? Color;
        public double? SpacingX;
        public double? SpacingY;
        public bool? EnableX;
        public bool? EnableY;
        public double? LineWidth;
        public LineStyle? LineStyle;

        public GraphGridDefinition(MathInfo gridExpr, ITypeComparer typeComparer) : base(typeComparer) {
            // we need one property list
            if (gridExpr.ParameterCount == 1) {
                this.BuildProperties(gridExpr.Parameter(1));
            }
        }

        /// <summary>
        /// Each field is assigned directly, so it reflects the builder's result even when the
        /// property is absent.
        /// </summary>
        protected override void BuildProperties(MathInfo properties) {
            this.Color = this.BuildColorProperty(NamesGraph.Color, properties);
            this.SpacingX = this.BuildRealProperty(NamesGraph.SpacingX, properties, 1);
            this.SpacingY = this.BuildRealProperty(NamesGraph.SpacingY, properties, 1);
            this.EnableX = this.BuildBoolProperty(NamesGraph.EnableX, properties);
            this.EnableY = this.BuildBoolProperty(NamesGraph.EnableY, properties);
            this.LineWidth = this.BuildRealProperty(NamesGraph.LineWidth, properties, 1);
            this.LineStyle = this.BuildLineStyleProperty(NamesGraph.LineStyle, properties);
        }
    }
}
