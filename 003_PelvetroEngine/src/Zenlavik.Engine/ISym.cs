/*
 * Contract for converting an object to a MathInfo with the help of a type comparer.
 */
namespace Zenlavik.Engine
{
    public interface ISym
    {
        MathInfo ToSym(ITypeComparer typeComparer);
    }
}
