/*
 * A contract for finding the parameter expression that lies between a start point and an end
 * point.
 */
using System.Windows;

namespace Zenlavik.VisualDisplay
{
    public interface IParamDisp
    {
        SymExpression GetParameterAt(Point startPos, Point endPos);
    }
}
