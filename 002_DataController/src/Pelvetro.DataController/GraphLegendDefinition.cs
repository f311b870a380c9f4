/*
 * Holds legend font, colors and placement read from a one-parameter property expression. The font
 * name falls back to the inherited defaultFontName, while font size and the three colors are
 * stored as their builders return them. The location is mapped from a named constant to a
 * ScottPlot Alignment. ShadowDirection is not read from the properties and keeps its initial
 * LowerRight.
 */
using Pelvetro.Engine;
using ScottPlot;
using Media = System.Windows.Media;

namespace Pelvetro.DataController
{
    internal class GraphLegendDefinition : GraphDefinitionBase
    {
        public string? FontName = null;
        public double? FontSize = null;
        public Media.Color? FontColor = null;
        public Media.Color? BackgroundColor = null;
        public Media.Color? FrameColor = null;
        public Alignment LegendLocation = Alignment.LowerRight;
        public Alignment ShadowDirection = Alignment.LowerRight;

        public GraphLegendDefinition(MathInfo legendExpr, ITypeComparer typeComparer)
            :base(typeComparer)
        {
            if (legendExpr.ParameterCount == 1)
            {
                BuildProperties(legendExpr.Parameter(1));
            }
        }

        protected override void BuildProperties(MathInfo properties)
        {
            // Passes defaultFontName as the fallback, so the font name has a value even when the
            // property is absent.
            FontName = BuildTextProperty(NamesGraph.FontName, properties, defaultFontName);
            FontSize = BuildRealProperty(NamesGraph.FontSize, properties);
            FontColor = BuildColorProperty(NamesGraph.FontColor, properties);
            BackgroundColor = BuildColorProperty(NamesGraph.BackgroundColor, properties);
            FrameColor = BuildColorProperty(NamesGraph.FrameColor, properties);
            // No default is passed, so a missing or unrecognized location gives LowerRight.
            LegendLocation = BuildLegendLocationProperty(NamesGraph.LegendLocation, properties);
        }

        /// <summary>
        /// Reads the first argument of the location property and compares its name ID against eight
        /// named positions, each returning the Alignment of the same name. When the property is
        /// absent or names none of them, defaultShape is returned, e.g. LowerRight for the call in
        /// BuildProperties.
        /// </summary>
        private static Alignment BuildLegendLocationProperty(int propertyNameId, MathInfo properties, Alignment defaultShape = Alignment.LowerRight)
        {
            var shapeExpr = GetGraphProperty(propertyNameId, properties, 1);
            if (shapeExpr != null)
            {
                if (shapeExpr.NameID == NamesGraph.LowerCenter)
                {
                    return Alignment.LowerCenter;
                }
                if (shapeExpr.NameID == NamesGraph.LowerLeft)
                {
                    return Alignment.LowerLeft;
                }
                if (shapeExpr.NameID == NamesGraph.LowerRight)
                {
                    return Alignment.LowerRight;
                }
                if (shapeExpr.NameID == NamesGraph.MiddleLeft)
                {
                    return Alignment.MiddleLeft;
                }
                if (shapeExpr.NameID == NamesGraph.MiddleRight)
                {
                    return Alignment.MiddleRight;
                }
                if (shapeExpr.NameID == NamesGraph.UpperCenter)
                {
                    return Alignment.UpperCenter;
                }
                if (shapeExpr.NameID == NamesGraph.UpperLeft)
                {
                    return Alignment.UpperLeft;
                }
                if (shapeExpr.NameID == NamesGraph.UpperRight)
                {
                    return Alignment.UpperRight;
                }
            }
            return defaultShape;
        }
    }
}
