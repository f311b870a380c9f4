// Stand-in for ScottPlot 4's plottables (ScottPlot.Plottable.*) as Pelvetro's graph code calls them:
// each wraps the served ScottPlot 5 plottable that draws it and hands its settings on.
extern alias SP5;

using DrwColor = System.Drawing.Color;
using SP = SP5::ScottPlot;

namespace ScottPlot.Plottable
{
    /// <summary>
    /// Each class keeps the ScottPlot 5 plottable it wraps and reads or writes that object's
    /// settings directly, converting colors, patterns and shapes through SP5Convert. A null label
    /// is stored as an empty string. The axis lines share one base over ScottPlot 5's AxisLine.
    /// </summary>
    public class ScatterPlot
    {
        private readonly SP.Plottables.Scatter scatter;

        internal ScatterPlot(SP.Plottables.Scatter scatter) { this.scatter = scatter; }

        public DrwColor Color { get => SP5Convert.Color(scatter.Color); set => scatter.Color = SP5Convert.Color(value); }
        public string Label { get => scatter.LegendText; set => scatter.LegendText = value ?? string.Empty; }
        public double LineWidth { get => scatter.LineWidth; set => scatter.LineWidth = (float)value; }
        /// <summary>
        /// LineStyle and MarkerShape can only be set in this stub, while ScottPlot 4 lets them be
        /// read as well.
        /// </summary>
        public LineStyle LineStyle { set => scatter.LinePattern = SP5Convert.Pattern(value); }
        public float MarkerSize { get => scatter.MarkerSize; set => scatter.MarkerSize = value; }
        public MarkerShape MarkerShape { set => scatter.MarkerShape = SP5Convert.Shape(value); }
    }

    public class ArrowCoordinated
    {
        private readonly SP.Plottables.Arrow arrow;
        private readonly float lineWidth;

        internal ArrowCoordinated(SP.Plottables.Arrow arrow, float lineWidth) { this.arrow = arrow; this.lineWidth = lineWidth; }

        // ScottPlot 4 sizes the arrowhead in line widths; ScottPlot 5 in pixels, along its edge and along its axis.
        public float ArrowheadLength { get => arrow.ArrowheadLength / lineWidth; set => arrow.ArrowheadLength = arrow.ArrowheadAxisLength = value * lineWidth; }
        public float ArrowheadWidth { get => arrow.ArrowheadWidth / lineWidth; set => arrow.ArrowheadWidth = value * lineWidth; }
        public string Label { get => arrow.LegendText; set => arrow.LegendText = value ?? string.Empty; }
    }

    public class MarkerPlot
    {
        private readonly SP.Plottables.Marker marker;

        internal MarkerPlot(SP.Plottables.Marker marker) { this.marker = marker; }

        public string Label { get => marker.LegendText; set => marker.LegendText = value ?? string.Empty; }
        public float MarkerSize { get => marker.MarkerSize; set => marker.MarkerSize = value; }
        public MarkerShape MarkerShape { set => marker.MarkerShape = SP5Convert.Shape(value); }
    }

    public class Polygon
    {
        private readonly SP.Plottables.Polygon polygon;

        internal Polygon(SP.Plottables.Polygon polygon) { this.polygon = polygon; }

        public double LineWidth { get => polygon.LineWidth; set => polygon.LineWidth = (float)value; }
        public DrwColor LineColor { get => SP5Convert.Color(polygon.LineColor); set => polygon.LineColor = SP5Convert.Color(value); }
        public string Label { get => polygon.LegendText; set => polygon.LegendText = value ?? string.Empty; }
    }

    public class Text
    {
        private readonly SP.Plottables.Text text;

        internal Text(SP.Plottables.Text text) { this.text = text; }

        public DrwColor Color { get => SP5Convert.Color(text.LabelStyle.ForeColor); set => text.LabelStyle.ForeColor = SP5Convert.Color(value); }
        public string FontName { get => text.LabelStyle.FontName; set { if (value is not null) text.LabelStyle.FontName = value; } }
        public float FontSize { get => text.LabelStyle.FontSize; set => text.LabelStyle.FontSize = value; }
    }

    public abstract class AxisLine
    {
        private readonly SP.Plottables.AxisLine line;

        internal AxisLine(SP.Plottables.AxisLine line) { this.line = line; }

        public DrwColor Color { get => SP5Convert.Color(line.LineColor); set => line.LineColor = SP5Convert.Color(value); }
        public double LineWidth { get => line.LineWidth; set => line.LineWidth = (float)value; }
        public LineStyle LineStyle { set => line.LinePattern = SP5Convert.Pattern(value); }
    }

    public class HLine : AxisLine
    {
        internal HLine(SP.Plottables.HorizontalLine line) : base(line) { }
    }

    public class VLine : AxisLine
    {
        internal VLine(SP.Plottables.VerticalLine line) : base(line) { }
    }
}
