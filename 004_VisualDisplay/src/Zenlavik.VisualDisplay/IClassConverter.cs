/*
 * A contract for converting one class expression into another MathOnlyObj.
 */
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
    public interface IClassConverter
    {
        MathOnlyObj ConvertClass(MathOnlyObj classExpr);
    }
}
