/*
 * Picks an expression builder version; Version4 is the zero default, though GetExprBuilder
 * defaults to Version5.
 */
namespace Zenlavik.Engine
{
    public enum ExprBuilderVersion
    {
        Version4 = 0,
        Version5 = 1,
    }
}
