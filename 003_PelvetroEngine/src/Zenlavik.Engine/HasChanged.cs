/*
 * Names a change-flag action: leave it alone, set it, or clear it.
 */
namespace Zenlavik.Engine
{
    public enum HasChangedType
    {
        None,
        SetHasChanged,
        ClearHasChanged,
    }
}
