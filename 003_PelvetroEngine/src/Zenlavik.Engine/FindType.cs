/*
 * Chooses whether a search matches text exactly or as a pattern.
 */
namespace Zenlavik.Engine
{
    public enum FindType
    {
        Exact = 0,
        Pattern,
    }
}
