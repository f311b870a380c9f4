/*
 * Describes a polygon from a two-parameter expression: a point list or single point, followed by a
 * property list. It reuses the base class's data building and line styling and adds a fill color.
 * GetGraphData yields the one series when data was built. Any other parameter count yields
 * nothing.
 */
using Pelvetro.Engine;
using System.Collections.Generic;
using Media = System.Windows.Media;

namespace Pelvetro.DataController
{
    internal class GraphPolygonDefinition : GraphDataDefinitionBase
    {
        readonly GraphData? data;
        public Media.Color? FillColor = null;

        public GraphPolygonDefinition(MathInfo polyExpr, ITypeComparer typeComparer)
            : base(typeComparer)
        {
            if (polyExpr.ParameterCount == 2)
            {
                var dataExpr = polyExpr.Parameter(1);
                // A first parameter that is neither a point list nor a point still yields a
                // GraphData, with an empty point list.
                data = BuildData(dataExpr);
                var propertyExpr = polyExpr.Parameter(2);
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
            // Reads the shared line properties first, then the fill color, which is stored as the
            // builder returns it.
            base.BuildProperties(properties);
            FillColor = BuildColorProperty(NamesGraph.FillColor, properties);
        }
    }
}
