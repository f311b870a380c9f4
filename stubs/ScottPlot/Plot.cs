// Stand-in for ScottPlot 4's ScottPlot.Plot as Pelvetro's graph code (GraphPlot) calls it: it keeps the
// figure's size and hands every plottable, axis, legend and the rendering on to the served ScottPlot 5.
extern alias SP5;

using System.Drawing;
using System.IO;
using ScottPlot.Plottable;
using DrwColor = System.Drawing.Color;
using SP = SP5::ScottPlot;

namespace ScottPlot
{
    /// <summary>
    /// Holds one ScottPlot 5 plot and the width and height given to the constructor; every render
    /// uses that size. Each Add method creates a ScottPlot 5 plottable and returns a wrapper that
    /// passes its settings through. Layout renders once to measure the automatic padding, then
    /// fixes each side it is not given to that measure. GetBitmap encodes a PNG and decodes it into
    /// a Bitmap that owns its pixels, independent of the stream.
    /// </summary>
    public class Plot
    {
        private readonly SP.Plot plot = new SP.Plot();
        private readonly int width;
        private readonly int height;

        public Plot(int width = 800, int height = 600)
        {
            this.width = width;
            this.height = height;
            XAxis = new Renderable.Axis(plot, plot.Axes.Bottom, true);
            YAxis = new Renderable.Axis(plot, plot.Axes.Left, false);
        }

        public Renderable.Axis XAxis { get; }

        public Renderable.Axis YAxis { get; }

        public void Title(string label, bool? bold = null, DrwColor? color = null, float? size = null, string fontName = null)
        {
            SP.LabelStyle title = plot.Axes.Title.Label;
            title.Text = label ?? string.Empty;
            if (bold is not null) title.Bold = bold.Value;
            if (color is not null) title.ForeColor = SP5Convert.Color(color.Value);
            if (size is not null) title.FontSize = size.Value;
            if (fontName is not null) title.FontName = fontName;
        }

        public ScatterPlot AddScatter(double[] xs, double[] ys)
        {
            return new ScatterPlot(plot.Add.Scatter(xs, ys));
        }

        public ArrowCoordinated AddArrow(double xTip, double yTip, double xBase, double yBase, float lineWidth = 2, DrwColor? color = null)
        {
            SP.Plottables.Arrow arrow = plot.Add.Arrow(xBase, yBase, xTip, yTip);
            arrow.ArrowWidth = lineWidth;
            if (color is not null)
            {
                arrow.ArrowFillColor = SP5Convert.Color(color.Value);
                arrow.ArrowLineColor = SP5Convert.Color(color.Value);
            }
            return new ArrowCoordinated(arrow, lineWidth);
        }

        public MarkerPlot AddPoint(double x, double y, DrwColor? color = null)
        {
            SP.Color? markerColor = color is null ? null : SP5Convert.Color(color.Value);
            return new MarkerPlot(plot.Add.Marker(x, y, SP.MarkerShape.FilledCircle, 5, markerColor));
        }

        public Plottable.Polygon AddPolygon(double[] xs, double[] ys, DrwColor? fillColor = null)
        {
            SP.Coordinates[] coordinates = new SP.Coordinates[xs.Length];
            for (int i = 0; i < xs.Length; i++)
            {
                coordinates[i] = new SP.Coordinates(xs[i], ys[i]);
            }
            SP.Plottables.Polygon polygon = plot.Add.Polygon(coordinates);
            if (fillColor is not null)
            {
                polygon.FillColor = SP5Convert.Color(fillColor.Value);
            }
            return new Plottable.Polygon(polygon);
        }

        public Text AddText(string label, double x, double y)
        {
            return new Text(plot.Add.Text(label, x, y));
        }

        public HLine AddHorizontalLine(double y)
        {
            return new HLine(plot.Add.HorizontalLine(y));
        }

        public VLine AddVerticalLine(double x)
        {
            return new VLine(plot.Add.VerticalLine(x));
        }

        // only the limits given are set; the others stay as the data make them
        public void SetAxisLimits(double? xMin = null, double? xMax = null, double? yMin = null, double? yMax = null)
        {
            plot.Axes.AutoScale();
            plot.Axes.SetLimits(xMin, xMax, yMin, yMax);
        }

        public Renderable.Legend Legend(bool enable = true, Alignment location = Alignment.LowerRight)
        {
            if (!enable)
            {
                return new Renderable.Legend(plot.HideLegend());
            }
            return new Renderable.Legend(plot.ShowLegend(SP5Convert.Alignment(location)));
        }

        // pixels between the figure's edge and the data area; a side not given keeps the automatic layout's
        public void Layout(float? left = null, float? right = null, float? bottom = null, float? top = null)
        {
            plot.RenderInMemory(width, height);
            SP.PixelRect dataRect = plot.RenderManager.LastRender.DataRect;
            plot.Layout.Fixed(new SP.PixelPadding(
                left ?? dataRect.Left,
                right ?? width - dataRect.Right,
                bottom ?? height - dataRect.Bottom,
                top ?? dataRect.Top));
        }

        public void Render()
        {
            plot.RenderInMemory(width, height);
        }

        public float GetPixelX(double x) => plot.GetPixel(new SP.Coordinates(x, 0)).X;

        public float GetPixelY(double y) => plot.GetPixel(new SP.Coordinates(0, y)).Y;

        public double GetCoordinateX(float pixelX) => plot.GetCoordinates(new SP.Pixel(pixelX, 0)).X;

        public double GetCoordinateY(float pixelY) => plot.GetCoordinates(new SP.Pixel(0, pixelY)).Y;

        /// <summary>
        /// renderFirst is ignored in this stub, and each call renders anew, whereas ScottPlot 4 can
        /// return its last render without drawing again.
        /// </summary>
        public Bitmap GetBitmap(bool renderFirst = true)
        {
            byte[] png = plot.GetImageBytes(width, height, SP.ImageFormat.Png);
            using MemoryStream ms = new MemoryStream(png);
            using Bitmap decoded = new Bitmap(ms);
            return new Bitmap(decoded);
        }
    }
}
