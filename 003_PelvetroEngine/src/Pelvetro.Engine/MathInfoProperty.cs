/*
 * Attaches a MathInfo to an expression as a property. Equals and IsExactSameAs use the MathInfo's
 * exact comparison, while IsSameAs uses its looser IsSameAs. A clone refers to the same MathInfo
 * object.
 */
using System.Collections.Immutable;

namespace Pelvetro.Engine
{
    public class MathInfoProperty : IProperty
    {
        public MathInfo Expression { get;}

        public MathInfoProperty(MathInfo expr)
        {
            Expression = expr;
        }

        public override int GetHashCode()
        {
            return Expression.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj is MathInfoProperty info) && Expression.IsExactSameAs(info.Expression);
        }

        public PropertyType Type { get { return PropertyType.MathInfo; } }

        public IProperty CloneMe()
        {
            return new MathInfoProperty(Expression);
        }

        public bool IsSameAs(IProperty property)
        {
            if (property.Type == PropertyType.MathInfo)
            {
                // The cast relies on PropertyType.MathInfo being reported only by
                // MathInfoProperty. Any other IProperty reporting that type would throw
                // InvalidCastException here and in IsExactSameAs.
                var mathInfoProp = (MathInfoProperty)property;
                return Expression.IsSameAs(mathInfoProp.Expression);
            }
            else
            {
                return false;
            }
        }

        public bool IsExactSameAs(IProperty property)
        {
            if (property.Type == PropertyType.MathInfo)
            {
                var mathInfoProp = (MathInfoProperty)property;
                return Expression.IsExactSameAs(mathInfoProp.Expression);
            }

            return false;
        }
    }
}
