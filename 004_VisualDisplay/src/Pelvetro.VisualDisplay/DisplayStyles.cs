using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// The style settings of a display object: font, text style, weight, point size and colours, read from the
    /// style properties (and classes) of its rendering expression. A setting that is not given stays null, so the
    /// object falls back to its parent or to the defaults of the ResourceManager.
    /// </summary>
    public class DisplayStyles
    {
        /// <summary>
        /// A location missing from the dictionary means no colour was given at this level, not
        /// black.
        /// </summary>
        private readonly Dictionary<ColorLocation, Color> colors = new Dictionary<ColorLocation, Color>();

        public string Font { get; set; }
        public FontStyle? TextStyle { get; set; }
        public FontWeight? Weight { get; set; }
        public double? PointSize { get; set; }

        public Color? ForegroundColor => GetColor(ColorLocation.CurrentText);
        public Color? BackgroundColor => GetColor(ColorLocation.CurrentBackground);

        public DisplayStyles() { }

        /// <summary>
        /// The colour entries are copied, so either object can change its colours without affecting
        /// the other.
        /// </summary>
        public DisplayStyles(DisplayStyles original)
        {
            Font = original.Font;
            TextStyle = original.TextStyle;
            Weight = original.Weight;
            PointSize = original.PointSize;
            foreach (var item in original.colors) colors.Add(item.Key, item.Value);
        }

        public Color? GetColor(ColorLocation location)
        {
            return colors.TryGetValue(location, out Color color) ? color : null;
        }

        public void SetColor(ColorLocation location, Color color)
        {
            // Overwrites any earlier colour for the location, so the last style read wins.
            colors[location] = color;
        }

        public void ClearColor(ColorLocation location)
        {
            colors.Remove(location);
        }

        /// <summary>
        /// Reads the style properties that stand among the parameters of a rendering expression.
        /// </summary>
        public void Update(MathOnlyObj renderingExpr, IClassConverter classConverter)
        {
            if (renderingExpr == null) return;
            // Only Properties, List and style-property parameters are read; all other parameters
            // are skipped.
            foreach (MathOnlyObj parameter in renderingExpr)
            {
                if (parameter.NameID == NamesProperties.Properties || parameter.NameID == NamesCode.List || MathCommon.IsStyleProperty(parameter))
                    UpdateStyleProperty(parameter, classConverter);
            }
        }

        /// <summary>
        /// Reads a style property, a list of them or a class (through the class converter of the notation).
        /// </summary>
        public void UpdateStyleProperty(MathOnlyObj styleExpr, IClassConverter classConverter)
        {
            if (styleExpr == null) return;
            // Items are read in order, so a later setting in a list overrides an earlier one.
            if (styleExpr.NameID == NamesProperties.Properties || styleExpr.NameID == NamesCode.List)
            {
                foreach (MathOnlyObj item in styleExpr) UpdateStyleProperty(item, classConverter);
                return;
            }
            // A single style with any parameter count other than one is ignored.
            if (styleExpr.ParameterCount != 1) return;

            MathOnlyObj value = styleExpr.Parameter(1);
            if (styleExpr.NameID == NamesStyleSheets.Class)
            {
                // With no class converter the class is ignored. A class that converts to another
                // Class expression is not followed further.
                MathOnlyObj classStyles = classConverter?.ConvertClass(styleExpr);
                if (classStyles != null && classStyles.NameID != NamesStyleSheets.Class) UpdateStyleProperty(classStyles, classConverter);
            }
            else if (styleExpr.NameID == NamesStyleSheets.FontFamily)
            {
                // A text value gives its text; any other value gives its name.
                Font = value.NameID == NamesText.Text ? value.Properties.GetText() : value.Name;
            }
            else if (styleExpr.NameID == NamesStyleSheets.FontStyle)
            {
                if (ConvertName(new FontStyleConverter(), value) is FontStyle fontStyle) TextStyle = fontStyle;
            }
            else if (styleExpr.NameID == NamesStyleSheets.FontWeight)
            {
                if (ConvertName(new FontWeightConverter(), value) is FontWeight fontWeight) Weight = fontWeight;
            }
            else if (styleExpr.NameID == NamesStyleSheets.FontSize)
            {
                // A value that is not a real number keeps the previous size.
                PointSize = MathCommon.GetReal(value) ?? PointSize;
            }
            else if (styleExpr.NameID == NamesStyleSheets.Color)
            {
                // Color and Backgroundcolor set the current text and background entries that
                // ForegroundColor and BackgroundColor read.
                SetColor(ColorLocation.CurrentText, ResourceManager.ConvertExpressionToColor(value));
            }
            else if (styleExpr.NameID == NamesStyleSheets.Backgroundcolor)
            {
                SetColor(ColorLocation.CurrentBackground, ResourceManager.ConvertExpressionToColor(value));
            }
        }

        // A style name such as Italic or Bold; a name WPF does not know leaves the setting as it was.
        private static object ConvertName(System.ComponentModel.TypeConverter converter, MathOnlyObj nameExpr)
        {
            // Only FormatException is caught; other exceptions still propagate.
            try { return converter.ConvertFromInvariantString(nameExpr.Name); }
            catch (System.FormatException) { return null; }
        }
    }
}
