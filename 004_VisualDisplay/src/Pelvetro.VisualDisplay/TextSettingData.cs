/*
 * Builds a snapshot of text settings in one of three ways: from the ResourceManager defaults, by
 * copying any ITextSettings, or by copying and then letting each active TextFormatProperty's style
 * overwrite fields. Equals and GetHashCode use the same seven fields, so two snapshots built
 * separately from the same inputs compare equal and hash alike. Fonts are compared by their Source
 * name rather than by instance.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// A snapshot of the text settings of a text segment: the settings of its display object (or the defaults),
    /// with the text format properties that are active over the segment applied on top.
    /// </summary>
    public class TextSettingData : ITextSettings
    {
        public FontFamily Font { get; set; }
        public FontStyle TextStyle { get; set; }
        public FontWeight Weight { get; set; }
        public double PointSize { get; set; }
        public Color ForegroundColor { get; set; }
        public Color BackgroundColor { get; set; }
        public int MaxWidth { get; set; }

        public TextSettingData()
        {
            Font = ResourceManager.DefaultFont;
            TextStyle = ResourceManager.DefaultTextStyle;
            Weight = ResourceManager.DefaultWeight;
            PointSize = ResourceManager.DefaultPointSize;
            ForegroundColor = ResourceManager.GetDefaultColor(ColorLocation.CurrentText);
            BackgroundColor = ResourceManager.GetDefaultColor(ColorLocation.UnhighlightedBackground);
            // The default width limit is set here directly, not read from ResourceManager like the
            // other defaults.
            MaxWidth = 768;
        }

        public TextSettingData(ITextSettings settings)
        {
            Font = settings.Font;
            TextStyle = settings.TextStyle;
            Weight = settings.Weight;
            PointSize = settings.PointSize;
            ForegroundColor = settings.ForegroundColor;
            BackgroundColor = settings.BackgroundColor;
            MaxWidth = settings.MaxWidth;
        }

        /// <summary>
        /// Copies the base settings first through the chained constructor, so the styles change the
        /// copy and never the source settings object.
        /// </summary>
        public TextSettingData(ITextSettings settings, IEnumerable<TextFormatProperty> activeProperties)
            : this(settings)
        {
            // Styles apply in the order the sequence yields them, and a later one overwrites a
            // field an earlier one set. For example, a HighlightStyleSetting replaces
            // BackgroundColor with the text highlight background. An empty sequence leaves a plain
            // copy.
            foreach (TextFormatProperty property in activeProperties)
            {
                property.Setting.Apply(this);
            }
        }

        public override bool Equals(object obj)
        {
            // Two FontFamily instances with the same Source count as the same font here.
            return obj is TextSettingData other && Font.Source == other.Font.Source && TextStyle == other.TextStyle &&
                   Weight == other.Weight && PointSize == other.PointSize && ForegroundColor == other.ForegroundColor &&
                   BackgroundColor == other.BackgroundColor && MaxWidth == other.MaxWidth;
        }

        public override int GetHashCode()
        {
            // Multiplying PointSize by 1000 before the cast keeps fractional sizes apart in the
            // hash: 10.5 gives 10500 and 10 gives 10000. Equal objects share every field used, so
            // they always get the same hash.
            return Font.Source.GetHashCode() + ResourceManager.FontStyleToInt(TextStyle) + ResourceManager.WeightToInt(Weight) +
                   (int)(PointSize * 1000) + ForegroundColor.GetHashCode() * 7 + BackgroundColor.GetHashCode() * 13 + MaxWidth;
        }
    }
}
