/*
 * Holds integer IDs for the graph vocabulary: object kinds such as Graph and Axis, the property
 * names used on them, marker shapes and legend locations. SetupNames receives a MathNameList,
 * keeps it in a static field, and fills every public field by asking that list to register the
 * field's own name under the group "Graph". The private Setup helpers only split that work, and
 * they are reached solely through SetupNames, after the object-kind names are registered. Until
 * SetupNames runs, each field keeps the int default of 0, so any comparison of a NameID against
 * these fields is only meaningful after setup.
 */
using System.Numerics;

namespace Pelvetro.Engine;

public static class NamesGraph
{
    /// <summary>
    /// Names of the kinds of graph objects; each field holds the ID returned for the text equal to
    /// its name, e.g. Arrow for "Arrow".
    /// </summary>
    public static int Graph;
    public static int Equation;
    public static int Data;
    public static int Arrow;
    public static int PlotPoint;
    public static int Polygon;
    public static int Text;
    public static int HorizontalLine;
    public static int VerticalLine;
    public static int Title;
    public static int XAxisLabel;
    public static int YAxisLabel;
    public static int Layout;
    public static int Legend;
    public static int Grid;
    public static int Axis;
    public static int PointList;

    /// <summary>
    /// Property names, filled by SetupGraphProperties rather than directly in SetupNames.
    /// </summary>
    public static int DataMinMax;
    public static int DataSpacing;
    public static int DataPoints;
    public static int LineWidth;
    public static int LineStyle;
    public static int LineColor;
    public static int MarkerSize;
    public static int MarkerShape;
    public static int Label;
    public static int SpacingX;
    public static int SpacingY;
    public static int EnableX;
    public static int EnableY;
    public static int FontName;
    public static int FontSize;
    public static int Color;
    public static int FontColor;
    public static int BackgroundColor;
    public static int FrameColor;
    public static int DisplayTicksX;
    public static int DisplayTicksY;
    public static int DisplayMinorTicksX;
    public static int DisplayMinorTicksY;
    public static int DisplayTickLabelsX;
    public static int DisplayTickLabelsY;
    public static int LogScaleX;
    public static int LogScaleY;
    public static int MinX;
    public static int MaxX;
    public static int MinY;
    public static int MaxY;
    public static int LegendLocation;
    public static int ArrowheadLength;
    public static int ArrowheadWidth;
    public static int FillColor;
    public static int Padding;
    public static int LabelXOffset;
    public static int LabelYOffset;

    /// <summary>
    /// Marker shape names, filled by SetupMarkerShapeNames in an order that differs from this
    /// declaration order (FilledDiamond before FilledSquare, TriangleDown before TriangleUp).
    /// </summary>
    public static int FilledCircle;
    public static int FilledSquare;
    public static int FilledDiamond;
    public static int OpenCircle;
    public static int OpenSquare;
    public static int OpenDiamond;
    public static int Asterisk;
    public static int HashTag;
    public static int Cross;
    public static int XShape;
    public static int VerticalBar;
    public static int TriangleUp;
    public static int TriangleDown;

    /// <summary>
    /// Legend location names, filled by SetupLegendLocationNames.
    /// </summary>
    public static int LowerCenter;
    public static int LowerLeft;
    public static int LowerRight;
    public static int MiddleLeft;
    public static int MiddleRight;
    public static int UpperCenter;
    public static int UpperLeft;
    public static int UpperRight;

    /// <summary>
    /// The list passed to SetupNames; RegisterName calls into it, so it has to be stored before the
    /// first registration.
    /// </summary>
    private static MathNameList internalNameList;

    /// <summary>
    /// Every graph name goes through here, so all of them are registered with the same group,
    /// "Graph".
    /// </summary>
    private static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Graph");
    }

    /// <summary>
    /// Must run before any field is read for a real ID; calling it again with another list replaces
    /// the stored list and re-registers every name against it.
    /// </summary>
    internal static void SetupNames(MathNameList nameList)
    {
        // Assigned first because every RegisterName call below reads this field.
        internalNameList = nameList;

        Graph = RegisterName("Graph");
        Equation = RegisterName("Equation");
        Data = RegisterName("Data");
        Arrow = RegisterName("Arrow");
        PlotPoint = RegisterName("PlotPoint");
        Polygon = RegisterName("Polygon");
        Text = RegisterName("Text");
        HorizontalLine = RegisterName("HorizontalLine");
        VerticalLine = RegisterName("VerticalLine");
        // The text "Title" is also registered by NamesReference; the group argument ("Graph" here,
        // "Reference" there) is what differs between the two calls.
        Title = RegisterName("Title");
        XAxisLabel = RegisterName("XAxisLabel");
        YAxisLabel = RegisterName("YAxisLabel");
        Layout = RegisterName("Layout");
        Legend = RegisterName("Legend");
        Grid = RegisterName("Grid");
        Axis = RegisterName("Axis");
        PointList = RegisterName("PointList");

        // The helpers run after the object-kind names above and in this sequence: properties, then
        // marker shapes, then legend locations.
        SetupGraphProperties();
        SetupMarkerShapeNames();
        SetupLegendLocationNames();
    }

    private static void SetupGraphProperties()
    {
        DataMinMax = RegisterName("DataMinMax");
        DataSpacing = RegisterName("DataSpacing");
        DataPoints = RegisterName("DataPoints");
        LineWidth = RegisterName("LineWidth");
        LineStyle = RegisterName("LineStyle");
        LineColor = RegisterName("LineColor");
        MarkerSize = RegisterName("MarkerSize");
        MarkerShape = RegisterName("MarkerShape");
        Label = RegisterName("Label");
        SpacingX = RegisterName("SpacingX");
        SpacingY = RegisterName("SpacingY");
        EnableX = RegisterName("EnableX");
        EnableY = RegisterName("EnableY");
        FontName = RegisterName("FontName");
        FontSize = RegisterName("FontSize");
        Color = RegisterName("Color");
        FontColor = RegisterName("FontColor");
        BackgroundColor = RegisterName("BackgroundColor");
        FrameColor = RegisterName("FrameColor");
        // The minor-tick and tick-label names are registered before DisplayTicksX and
        // DisplayTicksY, the reverse of the field order.
        DisplayMinorTicksX = RegisterName("DisplayMinorTicksX");
        DisplayMinorTicksY = RegisterName("DisplayMinorTicksY");
        DisplayTickLabelsX = RegisterName("DisplayTickLabelsX");
        DisplayTickLabelsY = RegisterName("DisplayTickLabelsY");
        DisplayTicksX = RegisterName("DisplayTicksX");
        DisplayTicksY = RegisterName("DisplayTicksY");
        LogScaleX = RegisterName("LogScaleX");
        LogScaleY = RegisterName("LogScaleY");
        MinX = RegisterName("MinX");
        MaxX = RegisterName("MaxX");
        MinY = RegisterName("MinY");
        MaxY = RegisterName("MaxY");
        LegendLocation = RegisterName("LegendLocation");
        ArrowheadLength = RegisterName("ArrowheadLength");
        ArrowheadWidth = RegisterName("ArrowheadWidth");
        FillColor = RegisterName("FillColor");
        Padding = RegisterName("Padding");
        LabelXOffset = RegisterName("LabelXOffset");
        LabelYOffset = RegisterName("LabelYOffset");
    }

    private static void SetupMarkerShapeNames()
    {
        FilledCircle = RegisterName("FilledCircle");
        FilledDiamond = RegisterName("FilledDiamond");
        FilledSquare = RegisterName("FilledSquare");
        OpenCircle = RegisterName("OpenCircle");
        OpenDiamond = RegisterName("OpenDiamond");
        OpenSquare = RegisterName("OpenSquare");
        Asterisk = RegisterName("Asterisk");
        HashTag = RegisterName("HashTag");
        Cross = RegisterName("Cross");
        XShape = RegisterName("XShape");
        VerticalBar = RegisterName("VerticalBar");
        TriangleDown = RegisterName("TriangleDown");
        TriangleUp = RegisterName("TriangleUp");
    }

    private static void SetupLegendLocationNames()
    {
        // LowerLeft is registered before LowerCenter, unlike the declaration order.
        LowerLeft = RegisterName("LowerLeft");
        LowerCenter = RegisterName("LowerCenter");
        LowerRight = RegisterName("LowerRight");
        MiddleLeft = RegisterName("MiddleLeft");
        MiddleRight = RegisterName("MiddleRight");
        UpperCenter = RegisterName("UpperCenter");
        UpperLeft = RegisterName("UpperLeft");
        UpperRight = RegisterName("UpperRight");
    }
}
