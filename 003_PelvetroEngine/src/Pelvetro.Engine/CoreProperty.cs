/*
 * Adds a property list to a member and carries it through construction, copying and XML. The
 * parameterless constructor leaves Properties null, so FromXml, which always assigns it, must run
 * before ToXml. The other constructors start with an empty list, and the copy constructor takes a
 * clone of the source list.
 */
using System.Xml.Linq;

namespace Pelvetro.Engine;

public abstract class PropertyMember : Member
{
    public MathPropertyList Properties;

    public PropertyMember() : base() { }
    public PropertyMember(int nameId) : base(nameId)
    {
        Properties = new MathPropertyList();
    }
    public PropertyMember(string name, string namespaceName) : base(name, namespaceName)
    {
        Properties = new MathPropertyList();
    }
    public PropertyMember(PropertyMember member) : base(member)
    {
        Properties = member.Properties.CloneMe();
    }
    public override void FromXml(XElement xml)
    {
        base.FromXml(xml);
        var xPropertyList = XMLHelper.GetElement("MathPropertyList", xml);
        Properties = xPropertyList != null ? XMLHelper.BuildObject<MathPropertyList>(xPropertyList) : new MathPropertyList();
    }
    public override XElement ToXml()
    {
        var result = base.ToXml();
        // Writing only non-empty lists pairs with FromXml, which turns a missing element back into
        // an empty list.
        if (Properties.Count > 0)
        {
            result.Add(Properties.ToXml());
        }
        return result;
    }
}
