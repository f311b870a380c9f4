/*
 * States of a math task, starting from New, which is zero and so the default.
 */
namespace Zenlavik.Engine
{
    public enum MathTaskStatus
    {
        New = 0,
        Completed,
        NoResult,
        Error,
    }
}
