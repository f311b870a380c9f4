// ReSharper disable once CheckNamespace
namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// Positions a <see cref="MathDispObj"/> with the parameters contained in the object.
    /// </summary>
    public static class DefaultPositioner
    {
        public static void Update(MathDispObj displayObj, double parentScale)
        {
            if (displayObj.OffsetObj != null)
            {
                CalculatePositionFromOffsetObj(displayObj, displayObj.OffsetObj, parentScale);
            }
            else if (displayObj.OffsetLocation != null)
            {
                var offsetLocObj = GetOffsetObj(displayObj);
                if (offsetLocObj != null)
                {
                    CalculatePositionFromOffsetObj(displayObj, offsetLocObj, parentScale);
                }
            }
            displayObj.Positioned = true;
        }

        /// <summary>
        /// Calculates the position of the display object based on the position of the provide local offsets.
        /// </summary>
        /// <remarks>
        /// This method calls <see cref="MathDispObj.CalcPosition"/> on <paramref name="offsetLocObj"/> if 
        /// it is not already positioned.
        /// </remarks>
        private static void CalculatePositionFromOffsetObj(
            MathDispObj displayObj, MathDispObj offsetLocObj, double parentScale)
        {
            if (!offsetLocObj.Positioned)
            {
                offsetLocObj.CalcPosition(parentScale);
            }
            var xnew = offsetLocObj.GetCornerX(displayObj.RefOffsetCorner) +
                       displayObj.XOffset*parentScale;
            var ynew = offsetLocObj.GetCornerY(displayObj.RefOffsetCorner) +
                       displayObj.YOffset*parentScale;
            displayObj.Move(xnew, ynew, displayObj.MyOffsetCorner);
        }

        /// <summary>
        /// Calculates a new offset from the display objects <c>OffsetLocation</c>.
        /// </summary>
        private static MathDispObj GetOffsetObj(MathDispObj displayObj)
        {
            if (displayObj.OffsetLocation.Count != 0)
            {
                PaintObj offsetObj = displayObj.ParentObj;
                for (int i = 0; i < displayObj.OffsetLocation.Count; i++)
                {
                    int childIndex = displayObj.OffsetLocation[i];
                    if (!(offsetObj is GroupDispBase group) || childIndex < 0 || childIndex >= group.Count)
                    {
                        return null;
                    }
                    offsetObj = group[childIndex];
                }
                return offsetObj as MathDispObj;
            }

            return null;
        }
    }
}
