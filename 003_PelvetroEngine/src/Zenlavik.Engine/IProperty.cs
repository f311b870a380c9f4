/*
 * Defines property kinds and a property contract that reports its kind, clones itself, and
 * compares itself to another property at two levels of strictness.
 */
namespace Zenlavik.Engine
{
    public enum PropertyType
    {
        Expression = 0,
        Text,
        Value,
        MathInfo,
        Highlight,
        Setting,
        Formatting,
        TypeResult,
    }

    public interface IProperty
    {
        PropertyType Type { get; }

        IProperty CloneMe();

        bool IsSameAs(IProperty property);

        bool IsExactSameAs(IProperty property);
    }
}
