/*
 * Keeps a set of member containers keyed by container ID, as a Member that can be saved to and
 * loaded from XML. Containers can be added, removed by ID or by the member they wrap, and looked
 * up by ID, member type or name ID. On save the contents go under a ContentList element, sorted by
 * member type and then by name.
 */
using System.Xml.Linq;

namespace Pelvetro.Engine
{
    /// <summary>
    /// Contains any Library that is imported, including Standard Library
    /// </summary>
    public class ContainerDictionary : Member
    {
        protected Dictionary<Guid, MemberContainer> list = [];
        private const string contentListXMLName = "ContentList";

        public ContainerDictionary() : base("Container dictionary", "")
        {
        }

        public ContainerDictionary(string mathNamespace) : base("Container dictionary", mathNamespace)
        {
        }

        public void AddContainer(MemberContainer container)
        {
            // Dictionary.Add throws ArgumentException when a container with the same ID is already
            // present.
            this.list.Add(container.ID, container);
        }

        public void Remove(MemberContainer member)
        {
            this.list.Remove(member.ID);
        }

        public void Remove(Member member)
        {
            // Only the first container whose Member equals the given member (using ==) is removed,
            // and nothing happens when none matches.
            var item = this.list.FirstOrDefault((c) => c.Value.Member == member).Value;
            if (item is not null)
            {
                Remove(item);
            }
        }

        public MemberContainer this[Guid key]
        {
            // Throws KeyNotFoundException for an unknown ID; use ContainsKey or TryGetValue to
            // check first.
            get { return this.list[key]; }
        }

        public bool ContainsKey(Guid key)
        {
            return this.list.ContainsKey(key);
        }

        public IEnumerable<MemberContainer> Get(MemberType memberType)
        {
            return this.list.Values.Where((c) => c.MemberType == memberType);
        }

        #region ISerializable Members

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            // Falls back to an element named "list" when there is no ContentList element.
            var items = XMLHelper.DeserializeList<MemberContainer>(xml.Element(contentListXMLName) ?? xml.Element("list"));

            foreach (MemberContainer c in items)
            {
                this.list.Add(c.ID, c);
            }
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();

            // Sorting by type and then by name gives the saved list a fixed order that does not
            // depend on dictionary order.
            xml.Add(XMLHelper.SerializeList(this.list.Values.OrderBy(item => item.MemberType).ThenBy(item => item.Member.Name), contentListXMLName));

            return xml;
        }

        public override XElement ToDebugXml()
        {
            XElement xml = base.ToXml();

            xml.Add(XMLHelper.SerializeListDebug(this.list.Values));

            return xml;
        }
        #endregion

        public IEnumerator<MemberContainer> GetEnumerator()
        {
            return this.list.Values.GetEnumerator();
        }

        public void TryGetValue(Guid key, out Member value)
        {
            list.TryGetValue(key, out MemberContainer container);
            // The value is null when the ID is not present.
            value = container?.Member;
        }

        public MemberContainer GetByName(int nameId)
        {
            return list.Values.FirstOrDefault(c => c.Member.NameID == nameId);
        }
    }
}
