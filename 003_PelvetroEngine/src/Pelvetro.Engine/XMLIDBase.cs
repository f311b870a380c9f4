using System.Xml.Linq;

namespace Pelvetro.Engine
{
    /// <summary>
    /// Abstract class that provides the construct of a an Explicit ID/CID and string as the
    /// preferred means for serialization, instead of System.Web.Serialization.XML
    /// </summary>
    public abstract class IDBase : XMLRegistered
    {
        /// <summary>
        /// id can be changed by SetID. loadId keeps the value that was created or read, and it is
        /// what ToXml writes.
        /// </summary>
        private Guid id;
        private Guid loadId;

        public Guid ID
        {
            get { return this.id; }
        }

        public Guid LoadID
        {
            get { return this.loadId; }
        }

        public IDBase()
        {
        }

        public IDBase(Guid newId)
        {
            this.id = newId;
            this.loadId = newId;
        }

        /// <summary>
        /// Only ID changes here. LoadID and the saved Guid attribute keep the previous value.
        /// </summary>
        public void SetID(Guid id)
        {
            this.id = id;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            // The Guid attribute is required, and a missing or malformed value throws.
            this.loadId = Guid.Parse(xml.Attribute(XName.Get(@"Guid")).Value);
            this.id = this.loadId;
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();

            xml.Add(new XAttribute(XName.Get(@"Guid"), this.loadId.ToString()));

            return xml;
        }

        public override XElement ToDebugXml()
        {
            return base.ToDebugXml();
        }
    }
}
