/*
 * Holds grid settings read from a one-parameter expression whose parameter is the property list.
 * All fields are nullable and take the builders' results directly, without the keep-default checks
 * used by the line and data definitions. Any other parameter count leaves every field null.
 */
using Pelvetro.Engine;
using ScottPlot;
using Media = System.Windows.Media;

namespace Pelvetro.DataController
{
    internal class GraphGridDefinition : GraphDefinitionBase
    {
        public Media.Color? Color = null;
        public double? SpacingX = null;
        public double? SpacingY = null;
        public bool? EnableX = null;
        public bool? EnableY = null;
        public double? LineWidth = null;
        public LineStyle? LineStyle = null;

        public GraphGridDefinition(MathInfo gridExpr, ITypeComparer typeComparer)
            : base(typeComparer)
        {
            if (gridExpr.ParameterCount == 1)
            {
                BuildProperties(gridExpr.Parameter(1));
            }
        }

        protected override void BuildProperties(MathInfo properties)
        {
            Color = BuildColorProperty(NamesGraph.Color, properties);
            // Spacing and enabling are separate properties per axis, so one axis can be configured
            // without touching the other.
            SpacingX = BuildRealProperty(NamesGraph.SpacingX, properties);
            SpacingY = BuildRealProperty(NamesGraph.SpacingY, properties);
            EnableX = BuildBoolProperty(NamesGraph.EnableX, properties);
            EnableY = BuildBoolProperty(NamesGraph.EnableY, properties);
            LineWidth = BuildRealProperty(NamesGraph.LineWidth, properties);
            LineStyle = BuildLineStyleProperty(NamesGraph.LineStyle, properties);
        }
    }
}
