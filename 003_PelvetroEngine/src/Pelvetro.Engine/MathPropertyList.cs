/*
 * Holds the properties attached to an expression in a list that is created on first add and reset
 * to null whenever a removal empties it, so Count, Items and the getters treat null as empty.
 * Properties are found by PropertyType or concrete class, cloned one by one when the list is
 * copied, and saved to or loaded from XML through XMLHelper. The text and value helpers assume at
 * most one of each: SetText replaces any existing TextProperty, and GetValue expects a single
 * Value property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Pelvetro.Engine
{
    public class MathPropertyList : XMLRegistered
    {
        /// <summary>
        /// Null stands for an empty list, and every removal path that leaves it empty sets it back
        /// to null.
        /// </summary>
        private List<IProperty> properties;

        public int Count { get { return properties == null ? 0 : properties.Count; } }

        /// <summary>
        /// Yields lazily over the live list, so changing the list during enumeration makes List's
        /// enumerator throw.
        /// </summary>
        public IEnumerable<IProperty> Items
        {
            get
            {
                if (properties != null)
                {
                    foreach (var property in properties)
                    {
                        yield return property;
                    }
                }
            }
        }

        public MathPropertyList()
        {

        }

        public MathPropertyList(MathPropertyList mathProperties)
        {
            // The copy stays null when the source is null or empty. Otherwise each property is
            // duplicated with its own CloneMe.
            if (mathProperties != null && mathProperties.Count > 0)
            {
                properties = [];
                foreach (var property in mathProperties.Items)
                {
                    properties.Add(property.CloneMe());
                }
            }
        }

        public void Add(IProperty property)
        {
            if (properties == null)
            {
                properties = [];
            }

            properties.Add(property);
        }

        public void AddRange(IEnumerable<IProperty> newProperties)
        {
            // The list is created only when newProperties yields at least one item, so adding an
            // empty range keeps it null.
            foreach (var property in newProperties)
            {
                if (properties == null)
                {
                    properties = [];
                }

                properties.Add(property);
            }
        }

        public bool Remove(IProperty property)
        {
            var removed = false;
            if (properties != null)
            {
                // List.Remove takes out the first entry equal by Equals. The property classes
                // override Equals to compare content, so an equal but different instance is also
                // removed.
                removed = properties.Remove(property);
                if (properties.Count == 0)
                {
                    properties = null;
                }
            }

            return removed;
        }

        public void Remove(IEnumerable<IProperty> deleteList)
        {
            if (properties != null)
            {
                foreach (var property in deleteList)
                {
                    properties.Remove(property);
                }
                if (properties.Count == 0)
                {
                    properties = null;
                }
            }
        }

        public void RemoveAll(Predicate<IProperty> match)
        {
            if (properties != null)
            {
                properties.RemoveAll(match);
                if (properties.Count == 0)
                {
                    properties = null;
                }
            }
        }

        public void RemoveByType(PropertyType propertyType)
        {
            if (properties != null)
            {
                properties.RemoveAll(p => p.Type == propertyType);
                if (properties.Count == 0)
                {
                    properties = null;
                }
            }
        }

        public MathPropertyList CloneMe()
        {
            return new MathPropertyList(this);
        }

        public IEnumerable<IProperty> Get(PropertyType propertyType)
        {
            if (properties != null)
            {
                foreach (var property in properties.Where(p => p.Type == propertyType))
                {
                    yield return property;
                }
            }
        }

        public ValuePropertyBase GetValue()
        {
            // SingleOrDefault returns null when there is no Value property and throws
            // InvalidOperationException when there are two or more. The cast expects Value
            // properties to derive from ValuePropertyBase.
            return (ValuePropertyBase)Get(PropertyType.Value).SingleOrDefault();
        }

        internal bool SameValue(MathPropertyList properties)
        {
            var value1 = GetValue();
            var value2 = properties.GetValue();

            // Two lists without a value count as the same. When only this list has one, its
            // IsSameAs is called with null; when only the other list has one, the answer is false.
            if (value1 == null && value2 == null)
            {
                return true;
            }

            if (value1 != null)
            {
                return value1.IsSameAs(value2);
            }

            return false;
        }

        internal bool HasProperty(IProperty property)
        {
            if (properties == null)
            {
                return false;
            }
            foreach (var p in properties)
            {
                // Comparison uses the argument's IsExactSameAs, not Equals, so matching follows
                // each property type's exact-match rule.
                if (property.IsExactSameAs(p))
                {
                    return true;
                }
            }
            return false;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // When the first child node is an element, it is read as the serialized list and
            // replaces any current properties. Otherwise the list is left as it was.
            if (xml.FirstNode is XElement props)
            {
                properties = [];
                var items = XMLHelper.DeserializeList<XMLRegistered>(props);                
                properties.AddRange(items.Select(p => p as IProperty));
            }
        }

        public override XElement ToXml()
        {
            var xml = base.ToXml();
            if (properties != null && properties.Count > 0)
            {
                // Only properties that implement IXMLRegistered are written, and any others are
                // left out of the XML.
                xml.Add(XMLHelper.SerializeList<IXMLRegistered>(properties.Where(p => p is IXMLRegistered).Select(p => p as IXMLRegistered)));
            }
            return xml;
        }

        public MathProperty GetMathProperty(int nameId)
        {
            // Returns the first MathProperty whose expression has the given NameID, or null when
            // none matches or the list is empty.
            return properties?.Where(p => p is MathProperty).Cast<MathProperty>().FirstOrDefault(p => p.Expression.NameID == nameId);
        }

        public TextProperty GetTextProperty()
        {
            TextProperty textProperty = null;
            if (properties != null)
            {
                textProperty = properties.Where(p => p is TextProperty).Cast<TextProperty>().FirstOrDefault();
            }
            return textProperty;
        }

        public string GetText()
        {
            if (properties != null)
            {
                var textProperty = GetTextProperty();
                if (textProperty != null)
                {
                    return textProperty.Text;
                }
            }

            return null;
        }

        public void SetText(string text)
        {
            if (properties == null)
            {
                properties = [];
            }
            else
            {
                // Any existing TextProperty is removed first, so the list holds one text, now at
                // the end.
                properties.RemoveAll(p => p is TextProperty);
            }
            var description = new TextProperty(text);
            properties.Add(description);
        }

        public int IndexOf(IProperty property)
        {
            if (properties == null)
            {
                return 0;
            }
            // Example: with three properties, a present one returns its index and an absent one
            // returns 3, the append position. An empty list returns 0.
            return properties.Contains(property) ? properties.IndexOf(property) : properties.Count;
        }

        public void Insert(int insertPosition, MathProperty property)
        {
            ArgumentNullException.ThrowIfNull(property);

            if (properties == null)
            {
                properties = [];                
            }
            // insertPosition must lie from 0 to Count, or List.Insert throws
            // ArgumentOutOfRangeException.
            properties.Insert(insertPosition, property);
        }

        public void Clear()
        {
            properties = null;
        }
    }
}
