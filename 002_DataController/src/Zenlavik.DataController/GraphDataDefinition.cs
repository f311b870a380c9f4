/*
 * Turns graph data expressions into arrays of coordinates for plotting. `GraphDataDefinitionBase`
 * collects points from a single `Point` or a point list into a `GraphData` of parallel X and Y
 * arrays, and it reads the shared line properties. `GraphDataDefinition` adds marker size and
 * shape. Its constructor expects a data argument followed by a properties argument. `GetGraphData`
 * yields the built data, if any.
 */
using Zenlavik.Engine;
using ScottPlot;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Zenlavik.DataController
{
    internal class GraphData
    {
        public double[] X;
        public double[] Y;

        /// <summary>
        /// `X` and `Y` are parallel arrays of equal length in list order. For a null or empty list,
        /// both stay null rather than becoming empty arrays.
        /// </summary>
        internal GraphData(List<Point> pointList)
        {
            if (pointList != null && pointList.Count > 0)
            {
                X = new double[pointList.Count];
                Y = new double[pointList.Count];

                int i = 0;
                foreach (Point point in pointList)
                {
                    X[i] = point.X;
                    Y[i] = point.Y;
                    i++;
                }
            }
        }
    }

    internal abstract class GraphDataDefinitionBase : GraphDefinitionBase
    {
        public double LineWidth = 1;
        public Color? Color;
        public LineStyle LineStyle = LineStyle.Solid;
        public string Label;

        public GraphDataDefinitionBase(ITypeComparer typeComparer) : base(typeComparer) { }

        /// <summary>
        /// A point list contributes each of its well-formed points, and a single `Point`
        /// contributes one. Any other expression gives an empty list, so the `GraphData` that comes
        /// back is non-null but has null arrays.
        /// </summary>
        protected GraphData BuildData(MathInfo dataExpr)
        {
            List<Point> pointList = new List<Point>();
            if (dataExpr.NameID == NamesGraph.PointList)
            {
                foreach (var pointExpr in dataExpr)
                {
                    AddPoint(pointExpr, pointList);
                }
            }
            else if (dataExpr.NameID == NamesMath.Point)
            {
                AddPoint(dataExpr, pointList);
            }

            return new GraphData(pointList);
        }

        private static void AddPoint(MathInfo pointExpr, List<Point> pointList)
        {
            // Entries that are not a `Point` with two parameters are skipped silently. Coordinates
            // that do not yield a real number become 0, so Point(x, 3) adds (0,3).
            if (pointExpr.NameID == NamesMath.Point && pointExpr.ParameterCount == 2)
            {
                var x = MathCommon.GetReal(new MathOnlyObj(pointExpr.Parameter(1))) ?? 0;
                var y = MathCommon.GetReal(new MathOnlyObj(pointExpr.Parameter(2))) ?? 0;
                pointList.Add(new Point(x, y));
            }
        }

        protected override void BuildProperties(MathInfo properties)
        {
            // The line width changes only when the property is present. Colour, label and line
            // style are replaced by the builders' results directly.
            var lw = BuildRealProperty(NamesGraph.LineWidth, properties);
            if (lw != null) LineWidth = lw.Value;

            Color = BuildColorProperty(NamesGraph.Color, properties);
            Label = BuildTextProperty(NamesGraph.Label, properties);
            LineStyle = BuildLineStyleProperty(NamesGraph.LineStyle, properties);
        }

        public abstract IEnumerable<GraphData> GetGraphData();

    }


    internal class GraphDataDefinition : GraphDataDefinitionBase
    {
        public double MarkerSize = 5;
        public MarkerShape MarkerShape = MarkerShape.filledCircle;
        private readonly GraphData data;

        public GraphDataDefinition(ITypeComparer typeComparer) : base(typeComparer) { }
        /// <summary>
        /// Expects two parameters: the data and then the properties. With any other count, `data`
        /// stays null and the marker and line defaults remain.
        /// </summary>
        public GraphDataDefinition(MathInfo dataExpr, ITypeComparer typeComparer) : base(typeComparer)
        {
            if (dataExpr.ParameterCount == 2)
            {
                data = BuildData(dataExpr.Parameter(1));
                var property = dataExpr.Parameter(2); // must be 0, expr, expr list

                BuildProperties(property);
            }
        }

        /// <summary>
        /// Yields nothing when `data` is null. When the input held no valid points, `data` exists
        /// with null arrays and is still yielded, as one item.
        /// </summary>
        public override IEnumerable<GraphData> GetGraphData()
        {
            if (data != null)
            {
                yield return data;
            }
        }

        protected override void BuildProperties(MathInfo properties)
        {
            // The base properties are read first, and the marker properties are read after them.
            // The current marker shape is passed as the fallback, so a missing property keeps
            // `filledCircle`.
            base.BuildProperties(properties);

            var pw = BuildRealProperty(NamesGraph.MarkerSize, properties);
            if (pw != null) MarkerSize = pw.Value;

            MarkerShape = BuildMarkerShapeProperty(NamesGraph.MarkerShape, properties, MarkerShape);
        }
    }
}
