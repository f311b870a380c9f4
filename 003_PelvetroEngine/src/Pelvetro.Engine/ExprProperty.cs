/*
 * Wraps a MathOnlyObj expression as an IProperty that can be stored in a property list and written
 * to or read from XML. MathProperty and SettingProperty differ only in the PropertyType they
 * report. That type takes part in comparison, hashing and equality, so an expression property and
 * a setting property holding the same expression never compare equal. Setting-typed instances are
 * the ones BuildSettingsExpr collects from a term.
 */
using System.Linq;
using System.Xml.Linq;

namespace Pelvetro.Engine
{
    public abstract class ExprPropertyBase : XMLRegistered, IProperty
    {
        public abstract PropertyType Type { get; }
        public MathOnlyObj Expression { get; protected set; }

        public ExprPropertyBase()
        {

        }

        public ExprPropertyBase(MathOnlyObj expr)
        {
            Expression = expr;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // Only the first child element is read as the expression, and with no child element
            // ElementAt throws ArgumentOutOfRangeException. base.FromXml runs first so inherited
            // state is restored before the expression.
            Expression = xml.Elements().ElementAt(0).BuildObject<MathOnlyObj>();
        }

        public override XElement ToXml()
        {
            var xml = base.ToXml();
            xml.Add(Expression.ToXml());
            return xml;
        }

        public bool IsSameAs(IProperty property)
        {
            // Matches only another ExprPropertyBase of the same PropertyType whose expression
            // IsSameAs this one.
            return (property is ExprPropertyBase other) && property.Type == Type && Expression.IsSameAs(other.Expression);
        }

        public bool IsExactSameAs(IProperty property)
        {
            return (property is ExprPropertyBase other) && property.Type == Type && Expression.IsSameAs(other.Expression);
        }
        
        public override int GetHashCode()
        {
            // Adds the PropertyType's numeric value so a MathProperty and a SettingProperty over
            // the same expression usually hash differently, in line with Equals, which also checks
            // Type.
            return Expression.GetHashCode() + (int)Type;
        }

        public override bool Equals(object obj)
        {
            if (obj is ExprPropertyBase other)
            {
                if (!other.Expression.IsSameAs(Expression))
                {
                    return false;
                }
                if (Type != other.Type)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public abstract IProperty CloneMe();
    }

    public class MathProperty : ExprPropertyBase
    {
        public override PropertyType Type { get { return PropertyType.Expression; } }

        public MathProperty()
        {
        }

        public MathProperty(MathOnlyObj expr) : base(expr)
        {
        }

        public override IProperty CloneMe()
        {
            // The clone gets a new MathOnlyObj instance built from the expression, not the same
            // reference.
            return new MathProperty(new MathOnlyObj(Expression));
        }
    }

    public class SettingProperty : ExprPropertyBase
    {
        public override PropertyType Type { get { return PropertyType.Setting; } }

        public SettingProperty()
        {
        }

        public SettingProperty(MathOnlyObj expr) : base(expr)
        {
        }        

        public override IProperty CloneMe()
        {
            return new SettingProperty(new MathOnlyObj(Expression));
        }
    }
}
