/*
 * Supplies the font settings shared by the text display classes. Each setting comes from the style
 * settings, or from the ResourceManager default when it is unset. SetMaxWidth derives the wrapping
 * width from the object's position and the margins.
 */
namespace Zenlavik.VisualDisplay
{
    using Zenlavik.Engine;
    using System;
    using System.Windows;
    using System.Windows.Media;

    public abstract class TextDispBase : MathDispObj, ITextSettings
    {
        /// <summary>
        /// Gets the maximum width to use for word wrapping.
        /// </summary>
        public int MaxWidth { get; protected set; }

        public TextDispBase() 
        { }
        public TextDispBase(TextDispBase original)
            : base(original)
        {
            MaxWidth = original.MaxWidth;
        }

#region ITextSettings
        public FontFamily Font
        {
            get 
            {
                // An unset font name gives the default font instead of a lookup.
                if (styleSettings.Font == null)
                {
                    return ResourceManager.DefaultFont;
                }
                return ResourceManager.GetFont(styleSettings.Font);
            }
        }
        public FontStyle TextStyle
        {
            get { return styleSettings.TextStyle ?? ResourceManager.DefaultTextStyle; }
        }
        public FontWeight Weight 
        { 
            get { return styleSettings.Weight ?? ResourceManager.DefaultWeight; } 
        }
        public double PointSize 
        { 
            get { return styleSettings.PointSize ?? ResourceManager.DefaultPointSize; }
        }
#endregion ITextSettings
        protected void SetMaxWidth()
        {
            var margins = GetMargins();
            var effectiveRight = margins.EffectiveMargin(AbsX, AlignmentType.Right);

            // The width runs from AbsX to the effective right margin, is truncated and is never
            // below 200. SizeChanged is raised only when the value differs, so repeated calls at
            // the same place do not force a resize.
            int maxWidth = (int)Math.Max(200, effectiveRight - AbsX);
            if (maxWidth != MaxWidth)
            {
                MaxWidth = maxWidth;
                SizeChanged = true;
            }
        }
    }
}
