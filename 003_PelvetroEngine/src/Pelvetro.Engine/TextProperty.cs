/*
 * Holds a free-text property and saves it to and loads it from a Text child element in XML.
 * Equals, IsSameAs and IsExactSameAs all compare Text by ordinal string equality, so two text
 * properties match only when their strings are identical. On save, text containing a space is
 * wrapped in double quotes; on load, line breaks are removed and one surrounding pair of quotes is
 * stripped, so the text a b is written as "a b" and read back as a b.
 */
using System.Xml.Linq;

namespace Pelvetro.Engine
{
    public class TextProperty : XMLRegistered, IProperty
    {
        private const string textXmlElement = "Text";

        public string Text { get; private set; }

        public TextProperty()
        {

        }

        public TextProperty(string text)
        {
            Text = text;            
        }

        public TextProperty(TextProperty textProp)
        {
            Text = textProp.Text;
        }

        public override int GetHashCode()
        {
            if (Text == null)
            {
                // Null text hashes to 0, in line with Equals, which treats two null texts as
                // equal.
                return 0;
            }

            return Text.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj is TextProperty other) && other.Text == Text;
        }

        public PropertyType Type { get { return PropertyType.Text; } }

        public IProperty CloneMe()
        {
            return new TextProperty(this);
        }

        public bool IsSameAs(IProperty property)
        {
            return IsExactSameAs(property);
        }

        public bool IsExactSameAs(IProperty property)
        {
            return (property is TextProperty other) && Text == other.Text;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // A missing Text element makes Element return null and .Value throw
            // NullReferenceException.
            var text = xml.Element(textXmlElement).Value;
            text = RemoveInvalidCharacters(text);
            Text = RemoveQuotes(text);
        }

        private static string RemoveInvalidCharacters(string text)
        {
            // Every line feed and carriage return is removed, so a multi-line text loads as one
            // line.
            text = text.Replace("\n", "");
            text = text.Replace("\r", "");
            return text;
        }

        private static string RemoveQuotes(string text)
        {
            var length = text.Length;
            var newText = text;
            // Strips one pair only when the text is at least two characters long and both starts
            // and ends with a double quote. A lone quote character is kept.
            if (length >= 2 && text[0] == '"' && text[^1] == '"')
            {
                newText = newText.Remove(length - 1);
                newText = newText.Remove(0, 1);
            }

            return newText;
        }

        public override XElement ToXml()
        {
            var xml = base.ToXml();
            var cleanText = XMLHelper.RemoveInvalidXmlChars(Text);
            if (cleanText.Contains(' '))
            {
                xml.Add(new XElement(textXmlElement, "\"" + cleanText + "\""));
            }
            else
            {
                xml.Add(new XElement(textXmlElement, cleanText));
            }
            return xml;
        }
    }
}
