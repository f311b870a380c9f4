/*
 * Keeps a Member's child containers in a dictionary keyed by each container's Guid ID, and lets
 * callers find them by ID, by member type, by wrapped member or by name ID. Containers come in
 * through AddContainer or FromXml and leave through either Remove overload. ToXml writes them in a
 * fixed order under a ContentList element, and FromXml also accepts a "list" element instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zenlavik.Engine
{
    public class ContainerDictionary : Member
    {
        private const string contentListXMLName = "ContentList";

        /// <summary>
        /// Keyed by MemberContainer.ID, so adding a second container with the same ID makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        protected Dictionary<Guid, MemberContainer> list = new Dictionary<Guid, MemberContainer>();

        public ContainerDictionary()
            : base("Container dictionary", "")
        {
        }

        public ContainerDictionary(string mathNamespace)
            : base("Container dictionary", mathNamespace)
        {
        }

        public void AddContainer(MemberContainer container)
        {
            this.list.Add(container.ID, container);
        }

        public void Remove(MemberContainer member)
        {
            this.list.Remove(member.ID);
        }

        /// <summary>
        /// Finds the first container whose wrapped Member is this same reference and removes it by
        /// ID; a member that is not held is ignored.
        /// </summary>
        public void Remove(Member member)
        {
            MemberContainer restoreContainer = this.list.FirstOrDefault(c => c.Value.Member == member).Value;
            if (restoreContainer != null)
            {
                Remove(restoreContainer);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown ID; use ContainsKey or TryGetValue to probe
        /// first.
        /// </summary>
        public MemberContainer this[Guid key] => this.list[key];

        public bool ContainsKey(Guid key)
        {
            return this.list.ContainsKey(key);
        }

        public IEnumerable<MemberContainer> Get(MemberType memberType)
        {
            // A deferred query that reads the dictionary only when enumerated, so containers added
            // later still show up.
            var listOfType = this.list.Values.Where(c => c.MemberType == memberType);
            return listOfType;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            // Falls back to "list" when no ContentList child exists; loaded containers are added
            // to the current contents rather than replacing them.
            var memberList = xml.Element(contentListXMLName) ?? xml.Element("list");
            foreach (MemberContainer member in XMLHelper.DeserializeList<MemberContainer>(memberList))
            {
                this.list.Add(member.ID, member);
            }
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();
            // Sorted by member type, then by member name, so the written order does not depend on
            // the order in which containers were added.
            var items = this.list.Values.OrderBy(item => item.MemberType).ThenBy(item => item.Member.Name);
            xml.Add(XMLHelper.SerializeList(items, contentListXMLName));
            return xml;
        }

        public override XElement ToDebugXml()
        {
            // Starts from the element built by the base ToXml and appends the containers unsorted.
            XElement xml = base.ToXml();
            xml.Add(XMLHelper.SerializeListDebug(this.list.Values));
            return xml;
        }

        public IEnumerator<MemberContainer> GetEnumerator()
        {
            return this.list.Values.GetEnumerator();
        }

        /// <summary>
        /// Gives back the wrapped Member rather than the container; value is null when the ID is
        /// not present.
        /// </summary>
        public void TryGetValue(Guid key, out Member value)
        {
            this.list.TryGetValue(key, out MemberContainer container);
            value = container != null ? container.Member : null;
        }

        public MemberContainer GetByName(int nameId)
        {
            return this.list.Values.FirstOrDefault(c => c.Member.NameID == nameId);
        }
    }
}
