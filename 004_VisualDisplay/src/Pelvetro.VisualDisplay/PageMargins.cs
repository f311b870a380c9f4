/*
 * Holds four page margins in pixels at 96 per inch, plus an optional total page width. It treats
 * content as pages laid side by side: EffectiveMargin finds the page a horizontal position falls
 * on and returns that page's left, center or right margin. The settings round-trip through XML
 * elements with invariant-culture numbers.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    public class PageMargins : XMLRegistered
    {
        public const double DPI = 96;
        public const double DefaultPageWidth = 8.5;

        /// <summary>
        /// Stored already in pixels; null means the default of 8.5 × 96 = 816.
        /// </summary>
        double? totalWidth = null;
        public double TotalPageWidth => totalWidth ?? (DefaultPageWidth * DPI);
        public double PageWidth => TotalPageWidth - Left - Right;
        public double PageRight => TotalPageWidth - Right;

        public double Left;
        public double Right;
        public double Top;
        public double Bottom;

        public PageMargins(double margin)
        {
            Left = margin;
            Right = margin;
            Top = margin;
            Bottom = margin;
        }

        public PageMargins(double margin, double totalWidth)
        {
            Left = margin;
            Right = margin;
            Top = margin;
            Bottom = margin;
            // The width arrives in inches and is clamped to 1..100 before conversion, so 11
            // becomes 1056 pixels and 0.5 becomes 96.
            if (totalWidth < 1) totalWidth = 1;
            if (totalWidth > 100) totalWidth = 100;
            this.totalWidth = totalWidth * DPI;
        }

        public PageMargins(PageMargins margins)
        {
            Left = margins.Left;
            Right = margins.Right;
            Top = margins.Top;
            Bottom = margins.Bottom;
            totalWidth = margins.totalWidth;
        }

        public double EffectiveMargin(double xPos, AlignmentType whichMargin)
        {
            // Example with width 816 and Left 96: xPos 900 gives page 1, start 816, and 816 + 816
            // − 900 = 732 is at least 200, so Left returns 912; xPos 1500 leaves only 132, so the
            // next page start, 1632, is used instead.
            double pagesOffsWhole = Math.Floor(xPos / TotalPageWidth);

            double fractPart = pagesOffsWhole * TotalPageWidth;
            if ((fractPart + TotalPageWidth) - xPos < 200)
            {
                fractPart = (pagesOffsWhole + 1) * TotalPageWidth;
            }

            switch (whichMargin)
            {
                case AlignmentType.Left:
                    return fractPart + Left;
                case AlignmentType.Center:
                    return fractPart + Left + (PageWidth / 2);
                case AlignmentType.Right:
                    return fractPart + Left + PageWidth;
                // Any other alignment gets the page start with no margin added.
                default:
                    return fractPart;
            }
        }

        public override XElement ToXml()
        {
            var result = base.ToXml();
            result.Add(new XElement("Left", Left));
            result.Add(new XElement("Right", Right));
            result.Add(new XElement("Top", Top));
            result.Add(new XElement("Bottom", Bottom));
            // A null width writes an empty element, which FromXml reads back as null.
            result.Add(new XElement("TotalWidth", totalWidth));
            return result;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // Left, Right, Top and Bottom must be present; TotalWidth may be missing or empty,
            // which restores the default width.
            Left = double.Parse(xml.Element("Left").Value, CultureInfo.InvariantCulture);
            Right = double.Parse(xml.Element("Right").Value, CultureInfo.InvariantCulture);
            Top = double.Parse(xml.Element("Top").Value, CultureInfo.InvariantCulture);
            Bottom = double.Parse(xml.Element("Bottom").Value, CultureInfo.InvariantCulture);
            string totalWidthValue = xml.Element("TotalWidth")?.Value;
            totalWidth = string.IsNullOrEmpty(totalWidthValue) ? null : double.Parse(totalWidthValue, CultureInfo.InvariantCulture);
        }
    }
}
