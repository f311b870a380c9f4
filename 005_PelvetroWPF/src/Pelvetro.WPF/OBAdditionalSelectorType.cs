/*
 * Lists four additional selector kinds, numbered zero through three in declaration order.
 */
namespace Pelvetro.WPF
{
    /// <summary>
    /// Enumeration 'OBAdditionalSelectorType'.
    /// </summary>
    public enum OBAdditionalSelectorType
    {
        BuiltInFunction,
        BuiltInObject,
        SymFunction,
        Evaluated,
    }
}
