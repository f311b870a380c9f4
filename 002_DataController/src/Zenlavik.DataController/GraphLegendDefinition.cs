/*
 * Reads legend font, colours and placement from a legend descriptor whose single argument is a
 * property list. Fonts and colours come from the base-class builders, with FontName falling back
 * to defaultFontName. The location is mapped from a property name to a ScottPlot Alignment. With a
 * different argument count nothing is read, the strings and colours stay null, and the location
 * keeps LowerRight.
 */
using System.Windows.Media;
using ScottPlot;
using Zenlavik.Engine;

namespace Zenlavik.DataController {
    class GraphLegendDefinition : GraphDefinitionBase {
        public string FontName;
        public double? FontSize;
        public Color? FontColor;
        public Color? BackgroundColor;
        public Color? FrameColor;

        /// <summary>
        /// Starts at LowerRight and is replaced only when BuildProperties runs.
        /// </summary>
        public Alignment LegendLocation = Alignment.LowerRight;

        public Alignment ShadowDirection = Alignment.LowerRight;

        public GraphLegendDefinition(MathInfo legendExpr, ITypeComparer typeComparer) : base(typeComparer) {
            // one property list is needed
            if (legendExpr.ParameterCount == 1) {
                this.BuildProperties(legendExpr.Parameter(1));
            }
        }

        protected override void BuildProperties(MathInfo properties) {
            this.FontName = this.BuildTextProperty(NamesGraph.FontName, properties, defaultFontName);
            this.FontSize = this.BuildRealProperty(NamesGraph.FontSize, properties, 1);
            this.FontColor = this.BuildColorProperty(NamesGraph.FontColor, properties);
            this.BackgroundColor = this.BuildColorProperty(NamesGraph.BackgroundColor, properties);
            this.FrameColor = this.BuildColorProperty(NamesGraph.FrameColor, properties);
            // Always assigned, so an absent or unrecognised location resets it to LowerRight.
            this.LegendLocation = this.BuildLegendLocationProperty(NamesGraph.LegendLocation, properties);
        }

        /// <summary>
        /// Compares the first argument of the property against eight known position names and
        /// returns the matching Alignment. A missing property, or any other name, returns
        /// defaultShape, which is LowerRight unless the caller passes another value.
        /// </summary>
        private Alignment BuildLegendLocationProperty(int propertyNameId, MathInfo properties, Alignment defaultShape = Alignment.LowerRight) {
            if (this.GetGraphProperty(propertyNameId, properties, 1) is MathInfo property) {
                if (property.NameID == NamesGraph.LowerCenter) {
                    return Alignment.LowerCenter;
                }

                if (property.NameID == NamesGraph.LowerLeft) {
                    return Alignment.LowerLeft;
                }

                if (property.NameID == NamesGraph.LowerRight) {
                    return Alignment.LowerRight;
                }

                if (property.NameID == NamesGraph.MiddleLeft) {
                    return Alignment.MiddleLeft;
                }

                if (property.NameID == NamesGraph.MiddleRight) {
                    return Alignment.MiddleRight;
                }

                if (property.NameID == NamesGraph.UpperCenter) {
                    return Alignment.UpperCenter;
                }

                if (property.NameID == NamesGraph.UpperLeft) {
                    return Alignment.UpperLeft;
                }

                if (property.NameID == NamesGraph.UpperRight) {
                    return Alignment.UpperRight;
                }
            }

            return defaultShape;
        }
    }
}
