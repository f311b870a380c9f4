/*
 * Holds a graph text item with its font name, size and color. The two-argument constructor takes
 * the text from the expression's first parameter and reads the properties from its second. The
 * font name falls back to the base default, while size and color stay null when they are absent.
 */
using System.Drawing.Text;

using ScottPlot;
using ScottPlot.Plottable;

using Pelvetro.Engine;

using DrwColor = System.Drawing.Color;
using MedColor = System.Windows.Media.Color;
using MedColors = System.Windows.Media.Colors;

namespace Pelvetro.DataController
{
    internal class GraphTextDefinitionBase : GraphDefinitionBase
    {
        public string? Text;
        public string? FontName;
        public float? FontSize;
        public MedColor? Color;

        public GraphTextDefinitionBase(ITypeComparer typeComparer) : base(typeComparer)
        {
        }

        public GraphTextDefinitionBase(MathInfo textExpr, ITypeComparer typeComparer) : base(typeComparer)
        {
            Text = textExpr.Parameter(1).GetText();
            MathInfo properties = textExpr.Parameter(2);
            BuildProperties(properties);
        }

        protected override void BuildProperties(MathInfo properties)
        {
            FontName = BuildTextProperty(NamesGraph.FontName, properties, defaultFontName);
            FontSize = (float?)BuildRealProperty(NamesGraph.FontSize, properties);
            Color = BuildColorProperty(NamesGraph.Color, properties);
        }
    }
}
