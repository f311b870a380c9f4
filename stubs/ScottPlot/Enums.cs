// Stand-in for ScottPlot 4's API (LineStyle, MarkerShape, Alignment) as Pelvetro's graph code calls it;
// the drawing is handed on to the served ScottPlot 5 (see Plot.cs).
extern alias SP5;

namespace ScottPlot
{
    /// <summary>
    /// Declares ScottPlot 4 style enums and converts them, along with System.Drawing colors, into
    /// ScottPlot 5 values. A line style with no match becomes solid, a marker shape with no match
    /// becomes none, and an alignment with no match becomes the lower right. The two dash-dot
    /// styles get patterns built here.
    /// </summary>
    public enum LineStyle { Solid, Dash, DashDot, DashDotDot, Dot }

    public enum MarkerShape { none, filledCircle, filledSquare, openCircle, openSquare, filledDiamond, openDiamond, asterisk, hashTag, cross, eks, verticalBar, triUp, triDown }

    public enum Alignment { UpperLeft, UpperRight, UpperCenter, MiddleLeft, MiddleRight, LowerLeft, LowerRight, LowerCenter }

    internal static class SP5Convert
    {
        public static SP5::ScottPlot.Color Color(System.Drawing.Color c) => new SP5::ScottPlot.Color(c.R, c.G, c.B, c.A);

        public static System.Drawing.Color Color(SP5::ScottPlot.Color c) => System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);

        public static SP5::ScottPlot.LinePattern Pattern(LineStyle style) => style switch
        {
            LineStyle.Dash => SP5::ScottPlot.LinePattern.Dashed,
            LineStyle.Dot => SP5::ScottPlot.LinePattern.Dotted,
            LineStyle.DashDot => new SP5::ScottPlot.LinePattern(new float[] { 8, 4, 2, 4 }, 0, "DashDot"),
            LineStyle.DashDotDot => new SP5::ScottPlot.LinePattern(new float[] { 8, 4, 2, 4, 2, 4 }, 0, "DashDotDot"),
            _ => SP5::ScottPlot.LinePattern.Solid,
        };

        public static SP5::ScottPlot.MarkerShape Shape(MarkerShape shape) => shape switch
        {
            MarkerShape.filledCircle => SP5::ScottPlot.MarkerShape.FilledCircle,
            MarkerShape.filledSquare => SP5::ScottPlot.MarkerShape.FilledSquare,
            MarkerShape.openCircle => SP5::ScottPlot.MarkerShape.OpenCircle,
            MarkerShape.openSquare => SP5::ScottPlot.MarkerShape.OpenSquare,
            MarkerShape.filledDiamond => SP5::ScottPlot.MarkerShape.FilledDiamond,
            MarkerShape.openDiamond => SP5::ScottPlot.MarkerShape.OpenDiamond,
            MarkerShape.asterisk => SP5::ScottPlot.MarkerShape.Asterisk,
            MarkerShape.hashTag => SP5::ScottPlot.MarkerShape.HashTag,
            MarkerShape.cross => SP5::ScottPlot.MarkerShape.Cross,
            MarkerShape.eks => SP5::ScottPlot.MarkerShape.Eks,
            MarkerShape.verticalBar => SP5::ScottPlot.MarkerShape.VerticalBar,
            MarkerShape.triUp => SP5::ScottPlot.MarkerShape.TriUp,
            MarkerShape.triDown => SP5::ScottPlot.MarkerShape.TriDown,
            _ => SP5::ScottPlot.MarkerShape.None,
        };

        public static SP5::ScottPlot.Alignment Alignment(Alignment alignment) => alignment switch
        {
            ScottPlot.Alignment.UpperLeft => SP5::ScottPlot.Alignment.UpperLeft,
            ScottPlot.Alignment.UpperRight => SP5::ScottPlot.Alignment.UpperRight,
            ScottPlot.Alignment.UpperCenter => SP5::ScottPlot.Alignment.UpperCenter,
            ScottPlot.Alignment.MiddleLeft => SP5::ScottPlot.Alignment.MiddleLeft,
            ScottPlot.Alignment.MiddleRight => SP5::ScottPlot.Alignment.MiddleRight,
            ScottPlot.Alignment.LowerLeft => SP5::ScottPlot.Alignment.LowerLeft,
            ScottPlot.Alignment.LowerCenter => SP5::ScottPlot.Alignment.LowerCenter,
            _ => SP5::ScottPlot.Alignment.LowerRight,
        };
    }
}
