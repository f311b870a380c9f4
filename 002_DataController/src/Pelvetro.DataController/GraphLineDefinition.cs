/*
 * Describes a horizontal or vertical straight line from a two-parameter expression. The first
 * parameter is the line's position, as a real that becomes 0 if it cannot be resolved, and the
 * second holds color, style and width. HorVer is true only for the horizontal-line name.
 */
using Pelvetro.Engine;
using ScottPlot;
using Media = System.Windows.Media;

namespace Pelvetro.DataController
{
    internal class GraphLineDefinition : GraphDefinitionBase
    {
        public bool HorVer;
        public double LineWidth = 1;
        public LineStyle LineStyle = LineStyle.Solid;
        public Media.Color? Color = null;
        public double Position;

        public GraphLineDefinition(MathInfo lineExpr, ITypeComparer typeComparer)
            : base(typeComparer)
        {
            // Set from the expression name even when the parameter count is wrong; in that case
            // Position stays 0 and all styling keeps its defaults.
            HorVer = (lineExpr.NameID == NamesGraph.HorizontalLine);
            if (lineExpr.ParameterCount == 2)
            {
                var numExpr = lineExpr.Parameter(1);
                Position = MathCommon.GetReal(new MathOnlyObj(numExpr)) ?? 0;
                var propertyExpr = lineExpr.Parameter(2);
                BuildProperties(propertyExpr);
            }
        }

        /// <summary>
        /// Width keeps its default of 1 when absent, while color and line style take the builders'
        /// results directly.
        /// </summary>
        protected override void BuildProperties(MathInfo properties)
        {
            Color = BuildColorProperty(NamesGraph.Color, properties);
            LineStyle = BuildLineStyleProperty(NamesGraph.LineStyle, properties);
            double? lineWidth = BuildRealProperty(NamesGraph.LineWidth, properties);
            if (lineWidth != null)
            {
                LineWidth = lineWidth.Value;
            }
        }
    }
}
