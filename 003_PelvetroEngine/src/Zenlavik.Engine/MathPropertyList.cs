/*
 * Holds a member's properties in a list that is created on the first add and set back to null
 * whenever a removal empties it, so null means there are no properties. Count, Items and the
 * lookup methods treat null as an empty list. Properties can be fetched by type, as text, or by a
 * math expression's name ID. CloneMe copies them deeply, and FromXml and ToXml carry them as one
 * child list element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zenlavik.Engine
{
    public class MathPropertyList : XMLRegistered
    {
        private List<IProperty> properties = null;

        public int Count
        {
            get
            {
                if (this.properties == null)
                {
                    return 0;
                }

                return this.properties.Count;
            }
        }

        /// <summary>
        /// An iterator that reads the list only when enumerated; changing the list during a foreach
        /// over Items makes List throw InvalidOperationException.
        /// </summary>
        public IEnumerable<IProperty> Items
        {
            get
            {
                if (this.properties != null)
                {
                    foreach (IProperty item in this.properties)
                    {
                        yield return item;
                    }
                }
            }
        }

        public MathPropertyList()
        {
        }

        /// <summary>
        /// Copies by cloning each property, so the copy holds its own IProperty instances; a null
        /// or empty source leaves the new list null.
        /// </summary>
        public MathPropertyList(MathPropertyList mathProperties)
        {
            if (mathProperties != null && mathProperties.Count > 0)
            {
                this.properties = new List<IProperty>();
                foreach (IProperty property in mathProperties.Items)
                {
                    this.properties.Add(property.CloneMe());
                }
            }
        }

        public void Add(IProperty property)
        {
            if (this.properties == null)
            {
                this.properties = new List<IProperty>();
            }

            this.properties.Add(property);
        }

        /// <summary>
        /// The list is created inside the loop, so an empty sequence leaves a null list null.
        /// </summary>
        public void AddRange(IEnumerable<IProperty> newProperties)
        {
            foreach (IProperty property in newProperties)
            {
                if (this.properties == null)
                {
                    this.properties = new List<IProperty>();
                }

                this.properties.Add(property);
            }
        }

        /// <summary>
        /// Returns false when the list is null or when List equality finds no match.
        /// </summary>
        public bool Remove(IProperty property)
        {
            bool res = false;

            if (this.properties != null)
            {
                res = this.properties.Remove(property);
                if (this.properties.Count == 0)
                {
                    this.properties = null;
                }
            }

            return res;
        }

        /// <summary>
        /// Entries in deleteList that are not present are skipped without error.
        /// </summary>
        public void Remove(IEnumerable<IProperty> deleteList)
        {
            if (this.properties != null)
            {
                foreach (IProperty property in deleteList)
                {
                    this.properties.Remove(property);
                }

                if (this.properties.Count == 0)
                {
                    this.properties = null;
                }
            }
        }

        public void RemoveAll(System.Predicate<IProperty> match)
        {
            if (this.properties != null)
            {
                this.properties.RemoveAll(match);
                if (this.properties.Count == 0)
                {
                    this.properties = null;
                }
            }
        }

        public void RemoveByType(PropertyType propertyType)
        {
            if (this.properties != null)
            {
                this.properties.RemoveAll(p => p.Type == propertyType);
                if (this.properties.Count == 0)
                {
                    this.properties = null;
                }
            }
        }

        public MathPropertyList CloneMe()
        {
            return new MathPropertyList(this);
        }

        public IEnumerable<IProperty> Get(PropertyType propertyType)
        {
            if (this.properties != null)
            {
                foreach (IProperty property in this.properties.Where(p => p.Type == propertyType))
                {
                    yield return property;
                }
            }
        }

        /// <summary>
        /// SingleOrDefault throws InvalidOperationException when more than one Value property
        /// exists, and returns null when there is none.
        /// </summary>
        public ValuePropertyBase GetValue()
        {
            return (ValuePropertyBase)this.Get(PropertyType.Value).SingleOrDefault();
        }

        /// <summary>
        /// Two missing values count as equal, and a missing value here counts as unequal; otherwise
        /// IsSameAs decides and may receive a null otherValue.
        /// </summary>
        internal bool SameValue(MathPropertyList properties)
        {
            ValuePropertyBase myValue = this.GetValue();
            ValuePropertyBase otherValue = properties.GetValue();

            if (myValue == null && otherValue == null)
            {
                return true;
            }

            if (myValue == null)
            {
                return false;
            }

            return myValue.IsSameAs(otherValue);
        }

        /// <summary>
        /// Matches by IsExactSameAs rather than by reference equality.
        /// </summary>
        internal bool HasProperty(IProperty property)
        {
            if (properties == null)
            {
                return false;
            }

            foreach (IProperty prop in this.properties)
            {
                if (property.IsExactSameAs(prop))
                {
                    return true;
                }
            }

            return false;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // Reads only the first child node, and only if it is an element; this replaces any
            // existing properties. Deserialized items that are not IProperty become null entries
            // through the as cast, and an empty list element leaves a non-null empty list.
            XElement firstElement = xml.FirstNode as XElement;
            if (firstElement != null)
            {
                this.properties = new List<IProperty>();
                List<XMLRegistered> list = XMLHelper.DeserializeList<XMLRegistered>(firstElement);
                this.properties.AddRange(list.Select(p => p as IProperty));
            }
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();

            // Properties that do not implement IXMLRegistered are left out of the XML.
            if (this.properties != null && this.properties.Count > 0)
            {
                xml.Add(XMLHelper.SerializeList<IXMLRegistered>(this.properties.Where(p => p is IXMLRegistered).Select(p => p as IXMLRegistered)));
            }

            return xml;
        }

        public MathProperty GetMathProperty(int nameId)
        {
            List<IProperty> props = this.properties;
            if (props == null)
            {
                return null;
            }

            // Returns the first MathProperty whose Expression has this name ID, or null when there
            // is none.
            return props.Where(p => p is MathProperty).Cast<MathProperty>().FirstOrDefault(p => p.Expression.NameID == nameId);
        }

        public TextProperty GetTextProperty()
        {
            TextProperty textProperty = null;

            if (this.properties != null)
            {
                textProperty = this.properties.Where(p => p is TextProperty).Cast<TextProperty>().FirstOrDefault();
            }

            return textProperty;
        }

        public string GetText()
        {
            if (this.properties != null)
            {
                var textProperty = GetTextProperty();
                if (textProperty != null)
                {
                    return textProperty.Text;
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces every existing TextProperty with one new TextProperty at the end of the list.
        /// </summary>
        public void SetText(string text)
        {
            if (this.properties == null)
            {
                this.properties = new List<IProperty>();
            }
            else
            {
                this.properties.RemoveAll(p => p is TextProperty);
            }

            TextProperty textProperty = new TextProperty(text);
            this.properties.Add(textProperty);
        }

        /// <summary>
        /// Returns a usable insert position: 0 for an empty list, the index when the property is
        /// found, and otherwise Count. For example, an absent property in a three-item list gives
        /// 3, so Insert places it at the end.
        /// </summary>
        public int IndexOf(IProperty property)
        {
            if (properties == null)
            {
                return 0;
            }

            if (properties.Contains(property))
            {
                return properties.IndexOf(property);
            }

            return this.properties.Count;
        }

        public void Insert(int insertPosition, MathProperty property)
        {
            if (property == null)
            {
                throw new System.ArgumentNullException();
            }

            if (properties == null)
            {
                this.properties = new List<IProperty>();
            }

            // insertPosition must lie between 0 and Count, or List.Insert throws
            // ArgumentOutOfRangeException.
            this.properties.Insert(insertPosition, property);
        }

        public void Clear()
        {
            this.properties = null;
        }
    }
}
