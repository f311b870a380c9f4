namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// A style that a text format property lays over a range of characters of an editable text.
    /// </summary>
    public abstract class StyleSettingBase
    {
        public StyleType Type { get; }

        protected StyleSettingBase(StyleType type)
        {
            Type = type;
        }

        /// <summary>
        /// Applies this style to the settings of a text segment.
        /// </summary>
        public abstract void Apply(TextSettingData settings);

        public override bool Equals(object obj)
        {
            // Equal when the concrete type and StyleType match; fields added by subclasses take no
            // part.
            return obj is StyleSettingBase other && other.GetType() == GetType() && other.Type == Type;
        }

        public override int GetHashCode()
        {
            // Hashes on Type only, which matches Equals.
            return (int)Type;
        }
    }

    /// <summary>
    /// Marks the highlighted (selected) characters of a text: they are drawn on the text highlight background.
    /// </summary>
    public class HighlightStyleSetting : StyleSettingBase
    {
        public HighlightStyleSetting() : base(StyleType.Highlight) { }

        public override void Apply(TextSettingData settings)
        {
            // Overwrites the background colour of the settings passed in.
            settings.BackgroundColor = ResourceManager.GetDefaultColor(ColorLocation.TextHighlightBackground);
        }
    }
}
