/*
 * Find/replace modes; values are implicit from zero, so Inactive is the default value.
 */
namespace Zenlavik.Engine
{
    public enum FindReplaceMode
    {
        Inactive,
        Find,
        Replace,
        Advanced,
    }
}
