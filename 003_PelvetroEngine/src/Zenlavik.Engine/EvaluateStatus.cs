/*
 * Evaluation outcome kinds; Pending is zero, so an unset status reads as Pending.
 */
namespace Zenlavik.Engine
{
    public enum EvaluateStatus
    {
        Pending = 0,
        Numeric = 1,
        Boolean = 2,
        None = 3,
        Error = 4,
        Expression = 5
    }
}
