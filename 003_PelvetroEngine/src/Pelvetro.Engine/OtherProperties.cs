/*
 * Attaches a TypeResult to an expression as a property. Equals compares the TypeResult with ==,
 * while IsSameAs and IsExactSameAs both use TypeResult.IsSameAs. A clone refers to the same
 * TypeResult object.
 */
namespace Pelvetro.Engine
{
    public class TypeResultProperty : IProperty
    {
        public TypeResult TypeResult { get; private set; }
        public PropertyType Type { get { return PropertyType.TypeResult; } }

        public TypeResultProperty(TypeResult typeResult)
        {
            TypeResult = typeResult;
        }

        public override bool Equals(object obj)
        {
            return (obj is TypeResultProperty other) && TypeResult == other.TypeResult;
        }

        public override int GetHashCode()
        {
            // TypeResult must not be null here, since GetHashCode is called on it directly.
            return TypeResult.GetHashCode();
        }

        public IProperty CloneMe()
        {
            return new TypeResultProperty(TypeResult);
        }

        public bool IsExactSameAs(IProperty property)
        {
            return IsSameAs(property);
        }

        public bool IsSameAs(IProperty property)
        {
            if (property is TypeResultProperty other)
            {
                return TypeResult.IsSameAs(other.TypeResult);
            }
            return false;
        }
    }
}
