/*
 * Chooses between BuildFirst and BuildAll processing; BuildFirst is the zero default.
 */
namespace Zenlavik.Engine
{
    public enum MathFunctionProcessingType
    {
        BuildFirst = 0,
        BuildAll = 1,
    }
}
