using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// Converts between colours and the names of the named colours (System.Windows.Media.Colors).
    /// </summary>
    public static class ColorHelpers
    {
        /// <summary>
        /// Read once, by reflection, from the public static properties of Colors.
        /// </summary>
        private static readonly PropertyInfo[] namedColors =
            typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// Returns the named colour, or black when no colour has that name.
        /// </summary>
        public static Color GetColorFromName(string colorName)
        {
            // Names match regardless of case; a name that matches nothing, including null, gives
            // black.
            PropertyInfo property = namedColors.FirstOrDefault(item => string.Equals(item.Name, colorName, StringComparison.OrdinalIgnoreCase));
            return property != null ? (Color)property.GetValue(null) : Colors.Black;
        }

        /// <summary>
        /// Returns the name of a named colour, or String.Empty when the colour has no name.
        /// </summary>
        public static string GetNameFromColor(Color color)
        {
            // A linear scan that calls each property getter. Some names share one value, such as
            // Aqua and Cyan, so whichever is found first is returned.
            PropertyInfo property = namedColors.FirstOrDefault(item => (Color)item.GetValue(null) == color);
            return property != null ? property.Name : String.Empty;
        }
    }
}
