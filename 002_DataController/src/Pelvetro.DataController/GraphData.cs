/*
 * Copies a list of points into parallel X and Y arrays of equal length, with X[i] and Y[i] taken
 * from the same point; a null or empty list leaves both arrays null.
 */
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    internal class GraphData
    {
        public double[] X;
        public double[] Y;

        internal GraphData(List<System.Windows.Point>? pointList)
        {
            if (pointList != null && pointList.Count > 0)
            {
                X = new double[pointList.Count];
                Y = new double[pointList.Count];
                int c = 0;
                foreach (var point in pointList)
                {
                    X[c] = point.X;
                    Y[c] = point.Y;
                    ++c;
                }
            }
        }
    }
}
