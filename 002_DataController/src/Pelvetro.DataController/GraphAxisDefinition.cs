/*
 * Reads an axis expression that holds one property set into nullable fields for the range, tick
 * display, tick labels, log scaling, colour and font of each axis. The constructor calls
 * BuildProperties only when the expression has exactly one parameter. Each field then takes the
 * builder's result directly, so a field stays null wherever its builder returns null.
 */
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    class GraphAxisDefinition : GraphDefinitionBase
    {
        public double? MinX;
        public double? MaxX;
        public double? MinY;
        public double? MaxY;
        public bool? DisplayTicksX;
        public bool? DisplayTicksY;
        public bool? DisplayMinorTicksX;
        public bool? DisplayMinorTicksY;
        public bool? DisplayTickLabelsX;
        public bool? DisplayTickLabelsY;
        public bool? LogScaleX;
        public bool? LogScaleY;
        public Color? Color;

        public string FontName;
        /// <summary>
        /// The initial 16 survives only when BuildProperties is not run; otherwise FontSize is
        /// replaced by the result of BuildRealProperty, which may be null.
        /// </summary>
        public double? FontSize = 16;

        public GraphAxisDefinition(MathInfo axisExpr, ITypeComparer typeComparer) : base(typeComparer)
        {
            if (axisExpr.ParameterCount == 1)
            {
                BuildProperties(axisExpr.Parameter(1));
            }
        }

        protected override void BuildProperties(MathInfo properties)
        {
            MinX = BuildRealProperty(NamesGraph.MinX, properties, 1);
            MaxX = BuildRealProperty(NamesGraph.MaxX, properties, 1);
            MinY = BuildRealProperty(NamesGraph.MinY, properties, 1);
            MaxY = BuildRealProperty(NamesGraph.MaxY, properties, 1);

            DisplayTicksX = BuildBoolProperty(NamesGraph.DisplayTicksX, properties);
            DisplayTicksY = BuildBoolProperty(NamesGraph.DisplayTicksY, properties);
            DisplayMinorTicksX = BuildBoolProperty(NamesGraph.DisplayMinorTicksX, properties);
            DisplayMinorTicksY = BuildBoolProperty(NamesGraph.DisplayMinorTicksY, properties);
            DisplayTickLabelsX = BuildBoolProperty(NamesGraph.DisplayTickLabelsX, properties);
            DisplayTickLabelsY = BuildBoolProperty(NamesGraph.DisplayTickLabelsY, properties);

            Color = BuildColorProperty(NamesGraph.Color, properties, null);

            // FontName is the only setting here given a non-null fallback, defaultFontName,
            // instead of null.
            FontName = BuildTextProperty(NamesGraph.FontName, properties, defaultFontName);
            FontSize = BuildRealProperty(NamesGraph.FontSize, properties, 1);

            LogScaleX = BuildBoolProperty(NamesGraph.LogScaleX, properties);
            LogScaleY = BuildBoolProperty(NamesGraph.LogScaleY, properties);
        }
    }
}
