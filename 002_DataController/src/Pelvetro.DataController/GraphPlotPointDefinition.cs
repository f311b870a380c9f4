/*
 * Describes a single marker drawn at one point, read from a two-parameter expression made of a
 * point and a property list. The properties set color, label, marker shape and marker size. Shape
 * and size keep a filled circle of size 5 unless the properties override them. Any other parameter
 * count leaves the position at the origin and every style at its initial value.
 */
using Pelvetro.Engine;
using ScottPlot;
using Media = System.Windows.Media;

namespace Pelvetro.DataController
{
    internal class GraphPlotPointDefinition : GraphDefinitionBase
    {
        public System.Windows.Point Position;
        public MarkerShape MarkerShape = MarkerShape.filledCircle;
        public double MarkerSize = 5;
        public Media.Color? Color = null;
        public string? Label = null;

        public GraphPlotPointDefinition(MathInfo plotPointExpr, ITypeComparer typeComparer)
            : base(typeComparer)
        {
            if (plotPointExpr.ParameterCount == 2)
            {
                var pointExpr = plotPointExpr.Parameter(1);
                // When the first parameter is not a two-coordinate point, Position stays at (0, 0)
                // but the properties are still applied.
                if (pointExpr.NameID == NamesMath.Point && pointExpr.ParameterCount == 2)
                {
                    // Each coordinate that cannot be resolved to a real becomes 0, matching the
                    // point handling in the data definitions.
                    var x = MathCommon.GetReal(new MathOnlyObj(pointExpr.Parameter(1))) ?? 0;
                    var y = MathCommon.GetReal(new MathOnlyObj(pointExpr.Parameter(2))) ?? 0;
                    Position = new System.Windows.Point(x, y);
                }

                MathInfo propertyExpr = plotPointExpr.Parameter(2);
                BuildProperties(propertyExpr);
            }
        }

        protected override void BuildProperties(MathInfo properties)
        {
            Color = BuildColorProperty(NamesGraph.Color, properties);
            Label = BuildTextProperty(NamesGraph.Label, properties);
            // Passes the current shape as the fallback, so filledCircle remains unless a shape is
            // named; size is overwritten only when present.
            MarkerShape = BuildMarkerShapeProperty(NamesGraph.MarkerShape, properties, MarkerShape);
            double? markerSize = BuildRealProperty(NamesGraph.MarkerSize, properties);
            if (markerSize != null)
            {
                MarkerSize = markerSize.Value;
            }
        }
    }
}
