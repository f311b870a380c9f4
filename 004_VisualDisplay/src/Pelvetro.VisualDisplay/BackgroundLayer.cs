/*
 * Pairs a background ID with a color and gives the pair value equality, so two layers with the
 * same ID and color compare equal and hash alike, for example as dictionary keys.
 */
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    public class BackgroundLayer
    {
        public int BackgroundID { get; private set; }
        public Color Color { get; private set; }

        public BackgroundLayer(int whichLayer, Color color)
        {
            BackgroundID = whichLayer;
            Color = color;
        }

        public override bool Equals(object obj)
        {
            if (obj is not BackgroundLayer bkLayer) return false;
            if (bkLayer.BackgroundID != BackgroundID) return false;
            if (bkLayer.Color != Color) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return BackgroundID + Color.GetHashCode();
        }
    }
}
