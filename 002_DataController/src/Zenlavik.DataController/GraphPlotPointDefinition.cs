/*
 * Describes a single marked point: a two-coordinate position, then a property list for colour,
 * label, marker shape and size.
 */
using System.Windows;
using System.Windows.Media;
using ScottPlot;
using Zenlavik.Engine;

namespace Zenlavik.DataController {
    class GraphPlotPointDefinition : GraphDefinitionBase {
        public Point Position;
        public Color? Color;
        public string Label;
        public double MarkerSize = 5;
        public MarkerShape MarkerShape = MarkerShape.filledCircle;

        public GraphPlotPointDefinition(MathInfo plotPointExpr, ITypeComparer typeComparer) : base(typeComparer) {
            // two parameters: position + properties
            if (plotPointExpr.ParameterCount == 2) {
                var pos = plotPointExpr.Parameter(1);
                // Only a Point node with two coordinates sets Position; anything else leaves it at
                // (0, 0). A coordinate that cannot be converted becomes 0.
                if (pos.NameID == NamesMath.Point && pos.ParameterCount == 2) {
                    double x = MathCommon.GetReal(new MathOnlyObj(pos.Parameter(1))) ?? 0;
                    double y = MathCommon.GetReal(new MathOnlyObj(pos.Parameter(2))) ?? 0;
                    this.Position = new Point(x, y);
                }

                var props = plotPointExpr.Parameter(2);
                this.BuildProperties(props);
            }
        }

        protected override void BuildProperties(MathInfo properties) {
            this.Color = this.BuildColorProperty(NamesGraph.Color, properties);
            this.Label = this.BuildTextProperty(NamesGraph.Label, properties);
            // The current shape is passed as the fallback, so filledCircle is kept when the
            // property is absent.
            this.MarkerShape = this.BuildMarkerShapeProperty(NamesGraph.MarkerShape, properties, this.MarkerShape);
            // MarkerSize keeps 5 unless a real size is given.
            if (this.BuildRealProperty(NamesGraph.MarkerSize, properties, 1) is double markerSize) {
                this.MarkerSize = markerSize;
            }
        }
    }
}
