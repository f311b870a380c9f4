/*
 * A four-sided margin that can be changed in place, with a copy constructor, exact value equality
 * and addition of another margin side by side.
 */
namespace Pelvetro.VisualDisplay
{
    public class SymMargin
    {
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;

        public SymMargin() { }
        public SymMargin(SymMargin original)
        {
            Left = original.Left;
            Right = original.Right;
            Top = original.Top;
            Bottom = original.Bottom;
        }

        public override bool Equals(object obj)
        {
            if (obj is not SymMargin margin) return false;
            if (Left != margin.Left) return false;
            if (Right != margin.Right) return false;
            if (Top != margin.Top) return false;
            if (Bottom != margin.Bottom) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Each side is cut to an int before summing, so margins that differ only by fractions
            // share a hash; Left 1.2 and Left 1.7 both give 1. Equal margins still hash alike.
            return (int)Left + (int)Right + (int)Top + (int)Bottom;
        }

        /// <summary>
        /// Changes this margin in place by adding each side of offset to the matching side, so Left
        /// 2 combined with Left 3 becomes 5.
        /// </summary>
        internal void Combine(SymMargin offset)
        {
            Left = Left + offset.Left;
            Right = Right + offset.Right;
            Top = Top + offset.Top;
            Bottom = Bottom + offset.Bottom;
        }
    }
}
