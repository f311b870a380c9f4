/*
 * Reads an axis expression into nullable range, tick, scale and font settings for a plot. The
 * constructor accepts only an expression with a single properties parameter and passes it to
 * `BuildProperties`, which fills every field from the property builders of the base class. Fields
 * are nullable so that each can carry no value; the font name falls back to the base class's
 * `defaultFontName`.
 */
using Zenlavik.Engine;
using ScottPlot;
using System.Windows.Media;

namespace Zenlavik.DataController
{
    internal class GraphAxisDefinition : GraphDefinitionBase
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
        /// <summary>
        /// `BuildProperties` overwrites this with whatever `BuildRealProperty` returns, so 16
        /// remains only when the constructor received something other than exactly one parameter.
        /// </summary>
        public double? FontSize = 16;
        public bool? LogScaleX;
        public bool? LogScaleY;

        public Color? Color;
        public string FontName;

        public GraphAxisDefinition(MathInfo axisExpr, ITypeComparer typeComparer) : base(typeComparer)
        {
            // With any other parameter count, no properties are read and all fields keep their
            // initial values.
            if (axisExpr.ParameterCount == 1)
            {
                var property = axisExpr.Parameter(1);
                BuildProperties(property);
            }
        }

        protected override void BuildProperties(MathInfo properties)
        {
            MinX = BuildRealProperty(NamesGraph.MinX, properties);
            MaxX = BuildRealProperty(NamesGraph.MaxX, properties);
            MinY = BuildRealProperty(NamesGraph.MinY, properties);
            MaxY = BuildRealProperty(NamesGraph.MaxY, properties);
            DisplayTicksX = BuildBoolProperty(NamesGraph.DisplayTicksX, properties);
            DisplayTicksY = BuildBoolProperty(NamesGraph.DisplayTicksY, properties);
            DisplayMinorTicksX = BuildBoolProperty(NamesGraph.DisplayMinorTicksX, properties);
            DisplayMinorTicksY = BuildBoolProperty(NamesGraph.DisplayMinorTicksY, properties);
            DisplayTickLabelsX = BuildBoolProperty(NamesGraph.DisplayTickLabelsX, properties);
            DisplayTickLabelsY = BuildBoolProperty(NamesGraph.DisplayTickLabelsY, properties);
            Color = BuildColorProperty(NamesGraph.Color, properties);
            // `defaultFontName` is given as the fallback, so the font name is set even when the
            // property is absent, if the builder applies the default.
            FontName = BuildTextProperty(NamesGraph.FontName, properties, defaultFontName);
            FontSize = BuildRealProperty(NamesGraph.FontSize, properties);
            LogScaleX = BuildBoolProperty(NamesGraph.LogScaleX, properties);
            LogScaleY = BuildBoolProperty(NamesGraph.LogScaleY, properties);
        }
    }
}
