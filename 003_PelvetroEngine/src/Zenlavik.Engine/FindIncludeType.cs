/*
 * Limits which finds are included: all, only type errors, or only validation errors.
 */
namespace Zenlavik.Engine
{
    public enum FindIncludeType
    {
        All = 0,
        OnlyTypeError,
        OnlyValidationError,
    }
}
