/*
 * Describes a filled polygon: a path that is turned into one point series, then the base
 * properties plus a fill colour.
 */
using System.Collections.Generic;
using System.Windows.Media;
using ScottPlot;
using Zenlavik.Engine;

namespace Zenlavik.DataController {
    class GraphPolygonDefinition : GraphDataDefinitionBase {
        private readonly GraphData data;

        public Color? FillColor;

        public GraphPolygonDefinition(MathInfo polyExpr, ITypeComparer typeComparer) : base(typeComparer) {
            // two parameters: path + properties
            if (polyExpr.ParameterCount == 2) {
                var path = polyExpr.Parameter(1);
                // BuildData, from the base class, converts the path into the polygon's single
                // series.
                this.data = this.BuildData(path);

                var props = polyExpr.Parameter(2);
                this.BuildProperties(props);
            }
        }

        /// <summary>
        /// Yields at most one series. It yields nothing when the constructor's argument count check
        /// failed and data stayed null.
        /// </summary>
        public override IEnumerable<GraphData> GetGraphData() {
            if (this.data != null) {
                yield return this.data;
            }
        }

        protected override void BuildProperties(MathInfo properties) {
            base.BuildProperties(properties);
            this.FillColor = this.BuildColorProperty(NamesGraph.FillColor, properties);
        }
    }
}
