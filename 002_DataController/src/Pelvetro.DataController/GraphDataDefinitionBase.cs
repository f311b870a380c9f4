/*
 * Shared base for definitions that plot point series. It holds the common line width, line style,
 * color and label and reads them from a property expression. It also turns a point-list or
 * single-point expression into GraphData. Subclasses call BuildData on their data parameter, then
 * BuildProperties, and hand the result out through GetGraphData.
 */
using Pelvetro.Engine;
using ScottPlot;
using System.Collections.Generic;
using Media = System.Windows.Media;

namespace Pelvetro.DataController
{
    internal abstract class GraphDataDefinitionBase : GraphDefinitionBase
    {
        public double LineWidth = 1;
        public LineStyle LineStyle = LineStyle.Solid;
        public Media.Color? Color = null;
        public string? Label = null;

        public abstract IEnumerable<GraphData> GetGraphData();

        public GraphDataDefinitionBase(ITypeComparer typeComparer)
            : base(typeComparer)
        { }

        /// <summary>
        /// Accepts either a point list, whose children each go through AddPoint, or one bare point.
        /// Any other expression still returns a GraphData, holding an empty list rather than null.
        /// </summary>
        protected static GraphData BuildData(MathInfo dataExpr)
        {
            List<System.Windows.Point> pointList = new();
            if (dataExpr.NameID == NamesGraph.PointList)
            {
                foreach (var point in dataExpr)
                {
                    AddPoint(point, pointList);
                }
            }
            else
            {
                if (dataExpr.NameID == NamesMath.Point)
                {
                    AddPoint(dataExpr, pointList);
                }
            }
            return new GraphData(pointList);
        }

        /// <summary>
        /// Entries that are not two-argument points are skipped without error. A coordinate GetReal
        /// cannot resolve becomes 0, so a point whose x is unresolved and whose y is 3 adds (0, 3).
        /// </summary>
        private static void AddPoint(MathInfo pointExpr, List<System.Windows.Point> pointList)
        {
            if (pointExpr.NameID == NamesMath.Point && pointExpr.ParameterCount == 2)
            {
                double x = MathCommon.GetReal(new MathOnlyObj(pointExpr.Parameter(1))) ?? 0;
                double y = MathCommon.GetReal(new MathOnlyObj(pointExpr.Parameter(2))) ?? 0;
                pointList.Add(new System.Windows.Point(x, y));
            }
        }

        /// <summary>
        /// Only line width is guarded so its default survives when the property is absent; color,
        /// label and line style take the builders' results directly.
        /// </summary>
        protected override void BuildProperties(MathInfo properties)
        {
            double? lineWidth = BuildRealProperty(NamesGraph.LineWidth, properties);
            if (lineWidth != null)
            {
                LineWidth = lineWidth.Value;
            }
            Color = BuildColorProperty(NamesGraph.Color, properties);
            Label = BuildTextProperty(NamesGraph.Label, properties);
            LineStyle = BuildLineStyleProperty(NamesGraph.LineStyle, properties);
        }
    }
}
