/*
 * Describes a horizontal or vertical reference line. It takes a position plus a property list and
 * keeps width 1.0 unless a line width property is given.
 */
using System.Windows.Media;
using ScottPlot;
using Zenlavik.Engine;

namespace Zenlavik.DataController {
    class GraphLineDefinition : GraphDefinitionBase {
        public bool HorVer;
        public Color? Color;
        public double Position;
        public double LineWidth = 1.0;
        public LineStyle LineStyle = LineStyle.Solid;

        /// <summary>
        /// HorVer is true for a HorizontalLine descriptor and false otherwise, which means vertical
        /// for the descriptors GraphDefinition sends here.
        /// </summary>
        public GraphLineDefinition(MathInfo lineExpr, ITypeComparer typeComparer) : base(typeComparer) {
            // note we use the name of the original definition 
            this.HorVer = lineExpr.NameID == NamesGraph.HorizontalLine;

            // two parameters: position + properties
            if (lineExpr.ParameterCount == 2) {
                var pos = lineExpr.Parameter(1);
                // A position that cannot be converted to a real becomes 0. With a wrong argument
                // count, Position stays 0 and no properties are read.
                this.Position = MathCommon.GetReal(new MathOnlyObj(pos)) ?? 0;

                var props = lineExpr.Parameter(2);
                this.BuildProperties(props);
            }
        }

        protected override void BuildProperties(MathInfo properties) {
            this.Color = this.BuildColorProperty(NamesGraph.Color, properties);
            // LineStyle is always replaced with the builder's result, unlike LineWidth, which
            // keeps 1.0 when absent.
            this.LineStyle = this.BuildLineStyleProperty(NamesGraph.LineStyle, properties);
            if (this.BuildRealProperty(NamesGraph.LineWidth, properties, 1) is double lineWidth) {
                this.LineWidth = lineWidth;
            }
        }
    }
}
