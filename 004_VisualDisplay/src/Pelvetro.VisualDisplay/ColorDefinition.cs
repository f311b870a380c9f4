/*
 * Pairs a Color with the ColorLocation it applies to, maps two fixed names to locations, and
 * builds a debug string that shows the color's name when ColorHelpers knows one.
 */
using System;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    public class ColorDefinition
    {
        public Color Color { get; private set; }
        public ColorLocation Location { get; private set; }

        public ColorDefinition() { }

        public ColorDefinition(ColorLocation location, Color color)
        {
            Location = location;
            Color = color;
        }

        /// <summary>
        /// Only "Text" and "Background" are recognised, and the match is case-sensitive; every
        /// other name, including null, gives ColorLocation.None.
        /// </summary>
        public static ColorLocation GetLocationFromName(string name)
        {
            switch (name)
            {
                case "Text":
                    return ColorLocation.TextActive;

                case "Background":
                    return ColorLocation.UnhighlightedBackground;

                default:
                    return ColorLocation.None;
            }
        }

        public override string ToString()
        {
            string colorname = ColorHelpers.GetNameFromColor(Color);
            // An empty name from ColorHelpers means the color has no known name, so the raw Color
            // value is printed instead.
            string name = (colorname == String.Empty) ?
                    base.ToString() + string.Format("{0} - {1}", Location, Color) :
                    base.ToString() + string.Format("{0} - {1}", Location, colorname);
            return name;
        }
    }
}
