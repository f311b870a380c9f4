/*
 * Supports saving and reloading a linked tree of members in a single XML file. A container wraps a
 * member with a Guid, and a link joins a parent container to a child container; on save, a link
 * writes only the saved Guids of its two ends. BuildConnectedMember installs a fresh connector in
 * the static Connector fields. While the XML loads, each container registers itself under its ID
 * and each link queues two connectors, and Connect then replaces those Guids with the loaded
 * containers. A stack preserves any connector already in place, so a nested load restores the
 * outer one when it finishes.
 */
using System.Xml.Linq;

namespace Pelvetro.Engine
{
    /// <summary>
    /// Used when saving, to be able to save complete linked structure within the same file.
    /// </summary>
    public class MemberContainer : IDBase
    {
        /// <summary>
        /// When null, FromXml does not register the loaded container.
        /// </summary>
        public static MemberConnector Connector;

        public Member Member;
        public MemberType MemberType;
        public bool IsExpanded;

        public MemberContainer()
        {
        }

        /// <summary>
        /// A new container gets a fresh Guid as both its ID and LoadID, and takes its type from the
        /// member.
        /// </summary>
        public MemberContainer(Member member) : base(Guid.NewGuid())
        {
            this.Member = member;
            this.MemberType = member.ExplorerNodeType;
        }

        #region Xml Serialization

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            // The MemberType attribute is required; if it is missing, reading .Value throws.
            var memberTypeName = xml.Attribute(XName.Get(@"MemberType")).Value;
            this.MemberType = EnumParsers.ParseMemberType(memberTypeName);
            // The member is read from the first child node.
            this.Member = XMLHelper.BuildObject<Member>(xml.FirstNode as XElement);
            if (this.MemberType == MemberType.ObjectsRoot)
            {
                // ObjectsRoot nodes always come back expanded after a load.
                this.IsExpanded = true;
            }

            // Registered under ID, which after base.FromXml equals the saved Guid that links refer
            // to.
            Connector?.ContainerList.Add(this.ID, this);
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();

            xml.Add(new XAttribute(XName.Get(@"MemberType"), EnumParsers.GetMemberTypeString(this.MemberType)));
            xml.Add(this.Member.ToXml());

            return xml;
        }

        public override XElement ToDebugXml()
        {
            return base.ToDebugXml();
        }

        public override string ToString()
        {
            return this.Member is null ? base.ToString() : this.Member.Name;
        }

        #endregion

    }

    public class LinkConnector : XMLRegistered
    {
        public Guid ID;
        public string MemberName;
        public LinkRelationship LinkConnectType;

        /// <summary>
        /// The link this connector fills in once Connect resolves its ID.
        /// </summary>
        internal MemberLink Link;

        public LinkConnector()
        {
        }

        public LinkConnector(MemberContainer container, LinkRelationship linkType)
        {
            this.LinkConnectType = linkType;

            // A missing end is saved as Guid.Empty with an empty name, and Connect turns it back
            // into null.
            if (container is null)
            {
                this.ID = Guid.Empty;
                this.MemberName = string.Empty;
            }
            else
            {
                // Uses LoadID, the Guid that IDBase.ToXml writes, so the reference matches the
                // container's saved attribute even after SetID has changed ID.
                this.ID = container.LoadID;
                this.MemberName = container.Member.Name;
            }
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            // Only ID and MemberName are read; the relationship is not stored and is set from
            // element position by MemberLink.FromXml.
            this.ID = Guid.Parse(xml.Attribute(XName.Get(@"ID")).Value);
            this.MemberName = xml.Attribute(XName.Get(@"MemberName")).Value;
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();

            xml.Add(new XAttribute(XName.Get(@"ID"), this.ID.ToString()));
            xml.Add(new XAttribute(XName.Get(@"MemberName"), this.MemberName));

            return xml;
        }
    }

    public class MemberLink : IDBase
    {
        public static MemberConnector Connector;

        public MemberContainer Parent;
        public MemberContainer Child;

        public ItemDebugStatus Status;

        public int DisplayOrderId;

        public MemberLink()
        {
        }

        public MemberLink(MemberContainer parent, MemberContainer child) : base(Guid.NewGuid())
        {
            this.Parent = parent;
            this.Child = child;
        }

        #region Xml Serialization

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            // The Order attribute must hold an integer, or int.Parse throws.
            this.DisplayOrderId = int.Parse(xml.Attribute(XName.Get(@"Order")).Value);

            //The links are only kept to ID references of the actual nodes in the tree. So here's where we have to link them back
            //up to the correct containers.
            if (Connector is not null)
            {
                // The parent connector must be the first child element and the child connector its
                // next sibling, which is the order ToXml writes them in.
                var parentElement = xml.FirstNode as XElement;
                LinkConnector parentConnector = XMLHelper.BuildObject<LinkConnector>(parentElement);
                parentConnector.LinkConnectType = LinkRelationship.Parent;
                parentConnector.Link = this;

                //Should be at the next sibling by definition. Making the calling format for this class extremely rigid
                LinkConnector childConnector = XMLHelper.BuildObject<LinkConnector>(parentElement.NextNode as XElement);
                childConnector.LinkConnectType = LinkRelationship.Child;
                childConnector.Link = this;

                Connector.LinkList.Add(parentConnector);
                Connector.LinkList.Add(childConnector);
            }
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();
            xml.Add(new XAttribute(XName.Get(@"Order"), this.DisplayOrderId));

            var parentConnector = new LinkConnector(this.Parent, LinkRelationship.Parent);
            var childConnector = new LinkConnector(this.Child, LinkRelationship.Child);

            xml.Add(parentConnector.ToXml());
            xml.Add(childConnector.ToXml());

            return xml;
        }

        public override XElement ToDebugXml()
        {
            return this.ToXml();
        }

        public override string ToString()
        {
            var parentName = "null";
            if (this.Parent is not null)
            {
                parentName = this.Parent.Member.Name;
            }

            // A null parent is printed as "null".
            return string.Format("MemberLink - Parent: {0} Child: {1}", parentName, this.Child.Member.Name);
        }
        #endregion

    }

    public class MemberConnector
    {
        private static readonly Stack<MemberConnector> connectorStack = new();

        public static T BuildConnectedMember<T>(XElement element, List<string> errList) where T : IXMLRegistered
        {
            // The outer connector is saved so that a nested load restores it when it finishes.
            connectorStack.Push(MemberContainer.Connector);

            MemberContainer.Connector = new MemberConnector();
            MemberLink.Connector = MemberContainer.Connector;
            T expr = default;
            try
            {
                expr = (T)Activator.CreateInstance(typeof(T));
                // During this call, every container and link that is read registers with the new
                // connector.
                expr.FromXml(element);
            }
            catch (Exception e)
            {
                // Load errors are collected rather than thrown, so expr may be partly filled, or
                // default if creating it failed.
                errList.Add("Error loading file: " + e.Message);
            }

            // Links are resolved even after a load error, using whatever was registered.
            MemberContainer.Connector.Connect();

            MemberContainer.Connector = connectorStack.Pop();
            MemberLink.Connector = MemberContainer.Connector;
            return expr;
        }

        public Dictionary<Guid, MemberContainer> ContainerList = [];
        public List<LinkConnector> LinkList = [];

        public void Connect()
        {
            foreach (var item in LinkList)
            {
                // Guid.Empty marks a missing end and sets that end to null.
                if (item.ID == Guid.Empty)
                {
                    if (item.LinkConnectType == LinkRelationship.Parent)
                    {
                        item.Link.Parent = null;
                    }
                    else if (item.LinkConnectType == LinkRelationship.Child)
                    {
                        item.Link.Child = null;
                    }
                }
                else
                {
                    if (ContainerList.TryGetValue(item.ID, out MemberContainer c))
                    {
                        if (item.LinkConnectType == LinkRelationship.Parent)
                        {
                            item.Link.Parent = c;
                        }
                        else if (item.LinkConnectType == LinkRelationship.Child)
                        {
                            item.Link.Child = c;
                        }
                    }
                    else
                    {
                        // An ID with no loaded container stops the resolve with "Broken link".
                        throw new ApplicationException("Broken link");
                    }
                }
            }
        }
    }
}
