/*
 * Holds process-wide rendering resources: value-keyed caches of brushes, pens, typefaces and font
 * families, a table of default colors per ColorLocation, default font settings and page margins.
 * The static constructor fills the lead-box brushes and the default colors. The class also
 * converts colors to and from math expressions (a color name or an ARGB call) and builds font
 * style expressions. It draws lines in solid, dashed, dotted, dash-dot or wavy styles through
 * cached pens.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Pelvetro.Engine;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
     public static class ResourceManager
    {
        #region private data 
        /// <summary>
        /// This is the brush cache, keyed by color value. GetPen also takes its brushes from here,
        /// so a pen and a brush of the same color share one brush object.
        /// </summary>
        private static readonly ConcurrentDictionary<Color, System.Windows.Media.Brush> brushes =
            new ConcurrentDictionary<Color, System.Windows.Media.Brush>();
        /// <summary>
        /// This is the pen cache, keyed by PenKey, which compares color, width and dash lengths to
        /// thousandths.
        /// </summary>
        private static readonly ConcurrentDictionary<PenKey, Pen> pens = new ConcurrentDictionary<PenKey, Pen>();
        private static readonly ConcurrentDictionary<TypeFaceKey, Typeface> typeFaces = new ConcurrentDictionary<TypeFaceKey, Typeface>();
        private static readonly ConcurrentDictionary<string, FontFamily> fonts = new ConcurrentDictionary<string, FontFamily>();
        #endregion
        #region public properties
        public static int DefaultStyleNameID { get; private set; }

        /// <summary>
        /// These translucent fill brushes are created once in the static constructor; all use
        /// opacity 0.3 except ClauseDisabledLeadBox at 0.6.
        /// </summary>
        public static Brush RenderingLeadBox { get; private set; }
        public static Brush PropertyLeadBox { get; private set; }
        public static Brush ClauseEnabledLeadBox { get; private set; }
        public static Brush ClauseDisabledLeadBox { get; private set; }
        #endregion

        #region public fields
        /// <summary>
        /// The highlight colors carry partial alpha. SetupDefaultColors copies these values into
        /// the default color table during class initialization, so later assignments to these
        /// fields do not change the table.
        /// </summary>
        public static Color ExpressionHighlightBackground = new Color { R = 51, G = 153, B = 255, A = 75 };
        public static Color NameHighlightBackground = new Color { R = 0, G = 255, B = 70, A = 50 };
        public static Color TextHighlightBackground = new Color { R = 150, G = 150, B = 150, A = 50 };
        public static Color TextHighlightFrame = new Color { R = 150, G = 150, B = 150, A = 180 };
        public static PageMargins PageMargins = new PageMargins(0.0);
        /// <summary>
        /// This is set to half of PageMargins.DPI, while PageMargins above uses zero.
        /// </summary>
        public static PageMargins DocumentPageMargins = new PageMargins(0.5 * PageMargins.DPI);
        public static ModuleSettings ModuleSettings = new ModuleSettings();
        #endregion

        #region constructor
        static ResourceManager()
        {
            RenderingLeadBox = new SolidColorBrush(System.Windows.Media.Colors.YellowGreen) {Opacity = .3};
            PropertyLeadBox = new SolidColorBrush(System.Windows.Media.Colors.Olive) {Opacity = .3};
            ClauseEnabledLeadBox = new SolidColorBrush(System.Windows.Media.Colors.LightBlue) {Opacity = .3};
            ClauseDisabledLeadBox = new SolidColorBrush(System.Windows.Media.Colors.LightSalmon) {Opacity = .6};
            // All static field initializers run before this body, including defaultColorSettings
            // declared further down, so the table and the highlight colors already exist when it
            // is filled.
            SetupDefaultColors();

            DefaultStyleNameID = NamesStyleSheets.Symbols;

            // ModuleSettings has already been created by its field initializer by this point.
            ModuleSettings.InitializeHorizontalPositionExpressions();
        }
        #endregion

        #region public methods
        /// <summary>
        /// An ARGB expression with exactly four parameters is read in alpha, red, green, blue
        /// order, with parameters indexed from 1. Any other expression, including ARGB with a
        /// different count, is resolved as a color name.
        /// </summary>
        public static Color ConvertExpressionToColor(MathOnlyObj colorExpr)
        {
            if (colorExpr.NameID == NamesColors.ARGB && colorExpr.ParameterCount == 4)
            {
                // A parameter that yields no integer becomes 0. In an unchecked context the byte
                // cast keeps the low eight bits, so 300 becomes 44.
                byte a = (byte)MathCommon.GetInteger(colorExpr.Parameter(1)).GetValueOrDefault();
                byte r = (byte)MathCommon.GetInteger(colorExpr.Parameter(2)).GetValueOrDefault();
                byte g = (byte)MathCommon.GetInteger(colorExpr.Parameter(3)).GetValueOrDefault();
                byte b = (byte)MathCommon.GetInteger(colorExpr.Parameter(4)).GetValueOrDefault();
                return Color.FromArgb(a, r, g, b);
            }

            return ColorHelpers.GetColorFromName(colorExpr.Name);
        }

        /// <summary>
        /// This is the inverse of ConvertExpressionToColor. A color with a non-empty name becomes a
        /// name registered in the "Colors" list. Otherwise it becomes an ARGB expression whose four
        /// numbers are appended in the order ConvertExpressionToColor reads them.
        /// </summary>
        public static MathOnlyObj ConvertColorToExpression(Color color)
        {
            string colorName = ColorHelpers.GetNameFromColor(color);

            if (colorName != String.Empty)
            {
                return new MathOnlyObj(MathCommon.NameList.RegisterName(colorName, "Colors"));
            }

            MathOnlyObj colorExpr = new MathOnlyObj(NamesColors.ARGB);
            colorExpr.Add(MathCommon.NewNumber(color.A));
            colorExpr.Add(MathCommon.NewNumber(color.R));
            colorExpr.Add(MathCommon.NewNumber(color.G));
            colorExpr.Add(MathCommon.NewNumber(color.B));
            return colorExpr;
        }

        /// <summary>
        /// Gives each predefined weight a distinct integer for TypeFaceKey's hash. The first
        /// matching test wins, so a weight equal in value to an earlier one (for example Regular
        /// and Normal) returns the earlier value. Any other weight gets the final fallback.
        /// </summary>
        public static int WeightToInt(FontWeight weight)
        {
            if (weight == FontWeights.Normal) return 13;
            if (weight == FontWeights.Black) return 123;
            if (weight == FontWeights.Bold) return 237;
            if (weight == FontWeights.DemiBold) return 519;
            if (weight == FontWeights.ExtraBlack) return 39;
            if (weight == FontWeights.ExtraBold) return 739;
            if (weight == FontWeights.ExtraLight) return 1119;
            if (weight == FontWeights.Heavy) return 3187;
            if (weight == FontWeights.Light) return 5197;
            if (weight == FontWeights.Medium) return 7139;
            if (weight == FontWeights.Regular) return 9733;
            if (weight == FontWeights.SemiBold) return 11457;
            if (weight == FontWeights.Thin) return 31475;
            if (weight == FontWeights.UltraBlack) return 51983;
            if (weight == FontWeights.UltraBold) return 75137;
            if (weight == FontWeights.UltraLight) return 99351;

            return 1112223;
        }

        /// <summary>
        /// Uses the same scheme for font styles, with a fallback for any style that matches none of
        /// the three.
        /// </summary>
        public static int FontStyleToInt(FontStyle fontStyle)
        {
            if (fontStyle == FontStyles.Italic) return 193;
            if (fontStyle == FontStyles.Normal) return 279;
            if (fontStyle == FontStyles.Oblique) return 419;

            return 1239;
        }
        #endregion

        #region default color settings
        /// <summary>
        /// Each location may be added only once, because Dictionary.Add throws ArgumentException on
        /// a repeated key. Locations left out fall back to black in GetDefaultColor.
        /// </summary>
        private static void SetupDefaultColors()
        {
            AddDefaultColor(ColorLocation.CurrentBackground, Colors.Transparent);
            AddDefaultColor(ColorLocation.CenterLine, Colors.Firebrick);
            AddDefaultColor(ColorLocation.ConnectFrame, Colors.Black);
            AddDefaultColor(ColorLocation.ConnectGrip, Colors.Black);
            AddDefaultColor(ColorLocation.MyConnectGripFrame, Colors.Transparent);
            AddDefaultColor(ColorLocation.RefConnectGripFrame, Colors.Transparent);
            AddDefaultColor(ColorLocation.MyOffsetGrip, Colors.Yellow);
            AddDefaultColor(ColorLocation.RefOffsetGrip, Colors.Aquamarine);
            AddDefaultColor(ColorLocation.ScaleParamBackground, Colors.LightGray);
            AddDefaultColor(ColorLocation.CurrentText, Colors.Black);
            AddDefaultColor(ColorLocation.TextActive, Colors.Black);
            Color darkTeal = Color.FromArgb(170, 0, 100, 100);
            AddDefaultColor(ColorLocation.TextInactive, darkTeal);
            AddDefaultColor(ColorLocation.UnhighlightedBackground, Colors.Transparent);
            AddDefaultColor(ColorLocation.ExprHighlightBackground, ExpressionHighlightBackground);
            AddDefaultColor(ColorLocation.NameHighlightBackground, NameHighlightBackground);
            AddDefaultColor(ColorLocation.TextHighlightBackground, TextHighlightBackground);
            AddDefaultColor(ColorLocation.TextHighlightFrame, TextHighlightFrame);
        }

        private static readonly Dictionary<ColorLocation, ColorDefinition> defaultColorSettings = new Dictionary<ColorLocation, ColorDefinition>();

        private static void AddDefaultColor(ColorLocation location, Color color)
        {
            defaultColorSettings.Add(location, new ColorDefinition(location, color));
        }

        public static Color GetDefaultColor(ColorLocation location)
        {
            if (!defaultColorSettings.ContainsKey(location))
            {
                return Colors.Black;
            }

            return defaultColorSettings[location].Color;
        }
        #endregion
        
        #region fonts
        /// <summary>
        /// These are the default font settings, and only this class can replace them.
        /// </summary>
        public static FontFamily DefaultFont { get; private set; } = new FontFamily("Times New Roman");
        public static FontStyle DefaultTextStyle { get; private set; } = FontStyles.Normal;
        public static FontWeight DefaultWeight { get; private set; } = FontWeights.Normal;
        public static double DefaultPointSize { get; private set; } = 12;
        public static string DefaultFontTypeface { get; private set; } = "Regular";
        
        /// <summary>
        /// Returns the cached family for a name, creating and caching one on first request. If
        /// another thread added the name meanwhile, TryAdd leaves that entry in place and this call
        /// returns its own new object.
        /// </summary>
        public static FontFamily GetFont(string fontName)
        {
            if (fonts.ContainsKey(fontName))
            {
                return fonts[fontName];
            }

            FontFamily fontFamily = new FontFamily(fontName);
            fonts.TryAdd(fontName, fontFamily);
            return fontFamily;
        }
        #endregion

        #region brushes
        /// <summary>
        /// Brushes are shared between callers, so a returned brush must not be modified; a change
        /// would show in every later drawing of that color.
        /// </summary>
        public static Brush GetBrush(Color whichColor)
        {
            if (brushes.ContainsKey(whichColor))
            {
                return brushes[whichColor];
            }

            Brush brush = new SolidColorBrush(whichColor);
            brushes.TryAdd(whichColor, brush);
            return brush;
        }
        #endregion

        #region pens
        /// <summary>
        /// Pens are cached per color, thickness and dash pattern, and a null dashStyle yields a
        /// solid pen. Returned pens are shared in the same way as brushes.
        /// </summary>
        public static Pen GetPen(Color whichColor, double thickness, System.Windows.Media.DashStyle dashStyle = null)
        {
            PenKey key = new PenKey(whichColor, thickness, dashStyle);

            if (pens.ContainsKey(key))
            {
                return pens[key];
            }

            Pen pen = new Pen(GetBrush(whichColor), thickness);
            if (dashStyle != null)
            {
                pen.DashStyle = dashStyle;
            }
            pens.TryAdd(key, pen);
            return pen;
        }
        #endregion
        #region typefaces
        public static Typeface GetTypeFace(FontFamily font, FontStyle style, FontWeight weight)
        {
            // The key uses font.Source, so two FontFamily objects for the same source share one
            // typeface; the stretch is always Normal.
            TypeFaceKey key = new TypeFaceKey(font.Source, style, weight);
            if (typeFaces.ContainsKey(key))
            {
                return typeFaces[key];
            }

            Typeface typeFace = new Typeface(font, style, weight, FontStretches.Normal);
            typeFaces.TryAdd(key, typeFace);
            return typeFace;
        }
        #endregion

        /// <summary>
        /// Builds a List expression of four tagged entries: the family name as text, the style and
        /// weight as names registered in the "StyleSheets" list from their string forms, and the
        /// size as a number.
        /// </summary>
        public static MathOnlyObj BuildStyleExpression(FontFamily font, FontStyle fontStyle, 
            FontWeight fontWeight, double fontSize)
        {
            MathOnlyObj fontName = MathCommon.NewText(font.Source);
            MathOnlyObj fontStyleID = new MathOnlyObj(MathCommon.NameList.RegisterName(fontStyle.ToString(),
                "StyleSheets"));
            MathOnlyObj fontWeightID = new MathOnlyObj(MathCommon.NameList.RegisterName(fontWeight.ToString(),
                "StyleSheets"));
            MathOnlyObj pointSize = MathCommon.NewNumber(fontSize);

            MathOnlyObj styleExpr = new MathOnlyObj(NamesCode.List);
            styleExpr.Add(new MathOnlyObj(NamesStyleSheets.FontFamily) {fontName});
            styleExpr.Add(new MathOnlyObj(NamesStyleSheets.FontStyle) {fontStyleID});
            styleExpr.Add(new MathOnlyObj(NamesStyleSheets.FontWeight) {fontWeightID});
            styleExpr.Add(new MathOnlyObj(NamesStyleSheets.FontSize) {pointSize});
            return styleExpr;
        }

        public static void DrawLine(DrawingContext dc, Point start, Point end, ILine lineObj)
        {
            // Dispatches on LineType, and a type without a case draws nothing.
            switch (lineObj.LineType)
            {
                case LineTypes.Solid:
                    DrawSolidLine(dc, start, end, lineObj);
                    break;
                case LineTypes.DashDot:
                    DrawDashDotLine(dc, start, end, lineObj);
                    break;
                case LineTypes.DashDotDot:
                    DrawDashDotDotLine(dc, start, end, lineObj);
                    break;
                case LineTypes.Dot:
                    DrawDottedLine(dc, start, end, lineObj);
                    break;
                case LineTypes.Dash:
                    DrawDashedLine(dc, start, end, lineObj);
                    break;
                case LineTypes.Wavy:
                    DrawWavyLine(dc, start, end, lineObj);
                    break;
            }

        }

        private static void DrawSolidLine(DrawingContext dc, Point start, Point end, ILine line)
        {
            // Only solid lines get a minimum width. When Width*Scale is below 1 the thickness
            // becomes 1/Scale, so Width 0.2 at Scale 2 gives 0.4 and a thickness of 0.5, making
            // thickness*Scale exactly 1.
            double scaledWidth = line.Scale*line.Width;
            double thickness = line.Width;

            if (scaledWidth < 1)
            {
                thickness = 1/line.Scale;
            }

            Pen pen = GetPen(line.ForegroundColor, thickness);
            dc.DrawLine(pen, start, end);
        }

        private static void DrawDashedLine(DrawingContext dc, Point start, Point end, ILine line)
        {
            // WPF dash lengths are multiples of the pen thickness; here that is 8 on and 4 off.
            var dash = new System.Windows.Media.DashStyle(new List<double> { 8, 4 }, 0);
            Pen pen = GetPen(line.ForegroundColor, line.Width, dash);
            dc.DrawLine(pen, start, end);
        }

        private static void DrawDashDotLine(DrawingContext dc, Point start, Point end, ILine line)
        {
            // The pattern is a dash of 8, gap 4, dot 2, gap 4, repeating.
            var dash = new System.Windows.Media.DashStyle(new List<double> { 8, 4, 2, 4 }, 0);
            Pen pen = GetPen(line.ForegroundColor, line.Width, dash);
            dc.DrawLine(pen, start, end);
        }

        private static void DrawDashDotDotLine(DrawingContext dc, Point start, Point end, ILine line)
        {
            // One dash is followed by two dots, each separated by gaps of 4.
            var dash = new System.Windows.Media.DashStyle(new List<double> { 8, 4, 2, 4, 2, 4 }, 0);
            Pen pen = GetPen(line.ForegroundColor, line.Width, dash);
            dc.DrawLine(pen, start, end);

        }

        private static void DrawDottedLine(DrawingContext dc, Point start, Point end, ILine line)
        {
            // Dots of 2 alternate with gaps of 4, and the array holds the pair twice.
            var dash = new System.Windows.Media.DashStyle(new List<double> { 2, 4, 2, 4 }, 0);
            Pen pen = GetPen(line.ForegroundColor, line.Width, dash);
            dc.DrawLine(pen, start, end);
        }

        /// <summary>
        /// Draws a zigzag. Points alternate above and below a horizontal axis starting at the
        /// origin, then are rotated to the line's angle and moved to the start point.
        /// </summary>
        private static void DrawWavyLine(DrawingContext dc, Point start, Point end, ILine line)
        {
            Pen pen = GetPen(line.ForegroundColor, line.Width);
            double segmentLength = 3;
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double lineLength = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
            // The angle works out to atan2(dy, dx) in degrees, so a line going straight down (dx
            // 0, dy positive) turns the axis by 90 degrees.
            RotateTransform rotateTransform = new RotateTransform( 360 * -Math.Atan2(-dy, dx) / (2 * Math.PI));
            TranslateTransform translateOrigin = new TranslateTransform(start.X, start.Y);
            Point? prevPoint = null;

            // The step is adjusted so that whole steps fill the length. A length of 10 gives 4
            // cycles of 2.5 with amplitude 1.25, with points at x = 0, 2.5, 5, 7.5 and 10. A
            // zero-length line gives 0 cycles, one point and no segments drawn.
            int cycles = (int)Math.Ceiling(lineLength / segmentLength);
            segmentLength = lineLength / cycles;
            double deltaY = segmentLength / 2;

            for (int i = 0; i <= cycles; i++)
            {
                double currentY = deltaY;
                // Odd indices go below the axis, so the first point sits deltaY above the start
                // rather than on it.
                if (i % 2 == 1)
                {
                    currentY = -currentY;
                }

                Point currentPoint = new Point(i * segmentLength, currentY);
                currentPoint = translateOrigin.Transform(rotateTransform.Transform(currentPoint));
                if (prevPoint.HasValue)
                {
                    dc.DrawLine(pen, prevPoint.Value, currentPoint);
                }
                prevPoint = currentPoint;

            }


        }
    }
}
