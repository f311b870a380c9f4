/*
 * Lazily yields each font family that WPF reports as installed on the system.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    public static class TextUtilities
    {
        public static IEnumerable<FontFamily> FontList()
        {
            foreach(FontFamily fontFamily in Fonts.SystemFontFamilies)
            { yield return fontFamily; }
        }
    }
}
