/*
 * Turns an arrow expression with three parameters (tip point, base point and a property set) into
 * plain fields for drawing an arrow. The constructor reads the two points by position, then passes
 * the third parameter to BuildProperties, which overrides a default only where a property yields a
 * value.
 */
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    class GraphArrowDefinition : GraphDefinitionBase
    {
        public Point Tip;

        public Point Base;

        public Color? Color;

        public string Label;

        /// <summary>
        /// The defaults of 3, 3 and 5 stay in force when the expression lacks three parameters or
        /// when the builders return null for these properties.
        /// </summary>
        public int ArrowheadLength = 3;

        public int ArrowheadWidth = 3;

        public float LineWidth = 5;

        public GraphArrowDefinition(MathInfo arrowExpr, ITypeComparer typeComparer) : base(typeComparer)
        {
            if (arrowExpr.ParameterCount == 3)
            {
                MathInfo pt = arrowExpr.Parameter(1);
                // A parameter that is not a two-argument point leaves Tip at (0,0), and a
                // coordinate for which GetReal returns null becomes 0, so only one bad coordinate
                // is zeroed.
                if (pt.NameID == NamesMath.Point && pt.ParameterCount == 2)
                {
                    double x = MathCommon.GetReal(new MathOnlyObj(pt.Parameter(1))) ?? 0;
                    double y = MathCommon.GetReal(new MathOnlyObj(pt.Parameter(2))) ?? 0;

                    Tip = new Point(x, y);
                }

                pt = arrowExpr.Parameter(2);
                if (pt.NameID == NamesMath.Point && pt.ParameterCount == 2)
                {
                    double x = MathCommon.GetReal(new MathOnlyObj(pt.Parameter(1))) ?? 0;
                    double y = MathCommon.GetReal(new MathOnlyObj(pt.Parameter(2))) ?? 0;

                    Base = new Point(x, y);
                }

                BuildProperties(arrowExpr.Parameter(3));
            }
        }

        protected override void BuildProperties(MathInfo properties)
        {
            int? arrowheadLength = BuildIntegerProperty(NamesGraph.ArrowheadLength, properties);
            if (arrowheadLength != null)
            {
                ArrowheadLength = arrowheadLength.Value;
            }

            int? arrowheadWidth = BuildIntegerProperty(NamesGraph.ArrowheadWidth, properties);
            if (arrowheadWidth != null)
            {
                ArrowheadWidth = arrowheadWidth.Value;
            }

            double? lineWidth = BuildRealProperty(NamesGraph.LineWidth, properties, 1);
            if (lineWidth != null)
            {
                LineWidth = (float)lineWidth.Value;
            }

            // Unlike the sizes, Color and Label are assigned unconditionally, so they take
            // whatever the builders return, with null as the fallback passed in.
            Color = BuildColorProperty(NamesGraph.Color, properties, null);
            Label = BuildTextProperty(NamesGraph.Label, properties, null);
        }
    }
}
