/*
 * Builds one plotted data series from a two-parameter expression. The first parameter becomes the
 * points through the base class's BuildData, and the second supplies styling, adding marker size
 * and shape to the line properties the base reads. GetGraphData yields that single series, or
 * nothing when no data was built. Any other parameter count leaves data null and all styling at
 * its defaults.
 */
using Pelvetro.Engine;
using ScottPlot;
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    internal class GraphDataDefinition : GraphDataDefinitionBase
    {
        public MarkerShape MarkerShape = MarkerShape.filledCircle;
        public double MarkerSize = 5;
        readonly GraphData? data;

        /// <summary>
        /// Leaves data null, so this class's GetGraphData yields nothing; GraphEquationDefinition
        /// uses this constructor and produces its data itself.
        /// </summary>
        public GraphDataDefinition(ITypeComparer typeComparer)
            : base(typeComparer)
        { }

        public GraphDataDefinition(MathInfo dataExpr, ITypeComparer typeComparer)
            : base(typeComparer)
        {
            if (dataExpr.ParameterCount == 2)
            {
                data = BuildData(dataExpr.Parameter(1));
                var propertyExpr = dataExpr.Parameter(2);
                BuildProperties(propertyExpr);
            }
        }

        public override IEnumerable<GraphData> GetGraphData()
        {
            if (data != null)
            {
                yield return data;
            }
        }

        protected override void BuildProperties(MathInfo properties)
        {
            base.BuildProperties(properties);
            // Marker size is overwritten only when the property is present, whereas the shape
            // builder receives the current shape as its fallback.
            double? markerSize = BuildRealProperty(NamesGraph.MarkerSize, properties);
            if (markerSize != null)
            {
                MarkerSize = markerSize.Value;
            }
            MarkerShape = BuildMarkerShapeProperty(NamesGraph.MarkerShape, properties, MarkerShape);
        }
    }
}
