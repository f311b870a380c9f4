// Stand-in for ScottPlot 4's ScottPlot.Renderable.Axis and ScottPlot.Renderable.Legend as Pelvetro's graph
// code calls them; each hands its settings on to the served ScottPlot 5 axis, grid or legend.
extern alias SP5;

using DrwColor = System.Drawing.Color;
using SP = SP5::ScottPlot;

namespace ScottPlot.Renderable
{
    public class AxisDimensions
    {
        private readonly SP.IAxis axis;

        internal AxisDimensions(SP.IAxis axis) { this.axis = axis; }

        public double Min => axis.Min;
        public double Max => axis.Max;
    }

    public class Axis
    {
        private readonly SP.Plot plot;
        private readonly SP.IAxis axis;
        private readonly bool isX;
        private readonly float majorTickLength;
        private readonly float minorTickLength;

        internal Axis(SP.Plot plot, SP.IAxis axis, bool isX)
        {
            this.plot = plot;
            this.axis = axis;
            this.isX = isX;
            majorTickLength = axis.MajorTickStyle.Length;
            minorTickLength = axis.MinorTickStyle.Length;
            Dims = new AxisDimensions(axis);
        }

        public AxisDimensions Dims { get; }

        private SP.GridStyle GridStyle => isX ? plot.Grid.XAxisStyle : plot.Grid.YAxisStyle;

        /// <summary>
        /// A null label clears the axis label text here, whereas ScottPlot 4 keeps the label it
        /// had; the other null arguments leave their settings as they were, as in ScottPlot 4.
        /// </summary>
        public void Label(string label = null, DrwColor? color = null, float? size = null, bool? bold = null, string fontName = null)
        {
            axis.Label.Text = label ?? string.Empty;
            if (color is not null) axis.Label.ForeColor = SP5Convert.Color(color.Value);
            if (size is not null) axis.Label.FontSize = size.Value;
            if (bold is not null) axis.Label.Bold = bold.Value;
            if (fontName is not null) axis.Label.FontName = fontName;
        }

        // room between the tick labels and the axis label
        public void Layout(float? padding = null)
        {
            if (padding is not null && axis is SP.AxisPanels.AxisBase axisBase)
            {
                axisBase.PaddingBetweenTickAndAxisLabels = new SP.PixelPadding(padding.Value);
            }
        }

        public void Ticks(bool major, bool minor = true, bool majorLabels = true)
        {
            axis.MajorTickStyle.Length = major ? majorTickLength : 0;
            axis.MinorTickStyle.Length = minor ? minorTickLength : 0;
            axis.TickLabelStyle.IsVisible = majorLabels;
        }

        public void TickLabelStyle(string fontName = null, float? fontSize = null)
        {
            if (fontName is not null) axis.TickLabelStyle.FontName = fontName;
            if (fontSize is not null) axis.TickLabelStyle.FontSize = fontSize.Value;
        }

        public void Color(DrwColor color)
        {
            plot.Axes.Color(axis, SP5Convert.Color(color));
        }

        // minor ticks spaced as on a logarithmic scale (the data are already in log units)
        public void MinorLogScale(bool enable)
        {
            axis.TickGenerator = enable
                ? new SP.TickGenerators.NumericAutomatic { MinorTickGenerator = new SP.TickGenerators.LogMinorTickGenerator() }
                : new SP.TickGenerators.NumericAutomatic();
        }

        public void MajorGrid(bool? enable = null, DrwColor? color = null, float? lineWidth = null, LineStyle? lineStyle = null)
        {
            SP.GridStyle style = GridStyle;
            if (enable is not null) style.IsVisible = enable.Value;
            if (color is not null) style.MajorLineStyle.Color = SP5Convert.Color(color.Value);
            if (lineWidth is not null) style.MajorLineStyle.Width = lineWidth.Value;
            if (lineStyle is not null) style.MajorLineStyle.Pattern = SP5Convert.Pattern(lineStyle.Value);
        }
    }

    public class Legend
    {
        private readonly SP.Legend legend;

        internal Legend(SP.Legend legend) { this.legend = legend; }

        public string FontName { get => legend.FontName; set { if (value is not null) legend.FontName = value; } }
        /// <summary>
        /// Reads 0 while the ScottPlot 5 legend leaves its font size unset, whereas ScottPlot 4
        /// always reports a size.
        /// </summary>
        public float FontSize { get => legend.FontSize ?? 0; set => legend.FontSize = value; }
        /// <summary>
        /// Write-only in this stub, whereas ScottPlot 4 can also read the legend's font colour.
        /// </summary>
        public DrwColor FontColor { set => legend.FontColor = SP5Convert.Color(value); }
        public DrwColor OutlineColor { get => SP5Convert.Color(legend.OutlineColor); set => legend.OutlineColor = SP5Convert.Color(value); }
        public DrwColor FillColor { get => SP5Convert.Color(legend.BackgroundColor); set => legend.BackgroundColor = SP5Convert.Color(value); }
    }
}
