/*
 * Reads an arrow expression into plain drawing values for a plot. The constructor takes the tip
 * point, the base point and a properties argument from the expression. `BuildProperties` then
 * overrides the default arrowhead sizes and line width only where the properties supply them, and
 * it sets the colour and label.
 */
using Zenlavik.Engine;
using ScottPlot;
using System.Windows;
using System.Windows.Media;

namespace Zenlavik.DataController
{
    internal class GraphArrowDefinition : GraphDefinitionBase
    {
        /// <summary>
        /// These defaults stay in place unless `BuildProperties` finds the matching property.
        /// </summary>
        public int ArrowheadLength = 3;
        public int ArrowheadWidth = 3;
        public float LineWidth = 5;

        public Point Tip;
        public Point Base;
        public Color? Color;
        public string Label;

        public GraphArrowDefinition(MathInfo arrowExpr, ITypeComparer typeComparer) : base(typeComparer)
        {
            // The expression must have exactly three parameters: tip, base and properties. With
            // any other count, every field keeps its default, and `Tip` and `Base` stay at (0,0).
            if (arrowExpr.ParameterCount == 3)
            {
                var tipExpr = arrowExpr.Parameter(1);
                // The tip is taken only from a `Point` with two parameters. A coordinate that does
                // not yield a real number becomes 0, so for example Point(a, 2) gives a tip at
                // (0,2).
                if (tipExpr.NameID == NamesMath.Point && tipExpr.ParameterCount == 2)
                {
                    var x = MathCommon.GetReal(new MathOnlyObj(tipExpr.Parameter(1))) ?? 0;
                    var y = MathCommon.GetReal(new MathOnlyObj(tipExpr.Parameter(2))) ?? 0;
                    Tip = new Point(x, y);
                }

                var baseExpr = arrowExpr.Parameter(2);
                if (baseExpr.NameID == NamesMath.Point && baseExpr.ParameterCount == 2)
                {
                    var x = MathCommon.GetReal(new MathOnlyObj(baseExpr.Parameter(1))) ?? 0;
                    var y = MathCommon.GetReal(new MathOnlyObj(baseExpr.Parameter(2))) ?? 0;
                    Base = new Point(x, y);
                }

                // Properties are read only after both points, and only when the parameter count is
                // three.
                var property = arrowExpr.Parameter(3);
                BuildProperties(property);
            }
        }


        protected override void BuildProperties(MathInfo properties)
        {
            var head = BuildIntegerProperty(NamesGraph.ArrowheadLength, properties);
            if (head != null) ArrowheadLength = head.Value;

            var width = BuildIntegerProperty(NamesGraph.ArrowheadWidth, properties);
            if (width != null) ArrowheadWidth = width.Value;

            var pw = BuildRealProperty(NamesGraph.LineWidth, properties);
            if (pw != null) LineWidth = (float)pw.Value;

            // Unlike the numeric fields, `Color` and `Label` are assigned directly from the
            // builder's result, with no fallback to a previous value.
            Color = BuildColorProperty(NamesGraph.Color, properties);
            Label = BuildTextProperty(NamesGraph.Label, properties);
        }
    }
}
