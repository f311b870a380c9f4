/*
 * Holds a container dictionary and a link list that together describe a tree of members. It is
 * built one of two ways: as an empty tree whose only root is a "References" folder, or by copying
 * the subtree below a given root node out of another link list. The copy walks children depth
 * first, and the copied top-level links have a null parent until SetParent fills it in. Both
 * collections are written to XML as child elements after the base class content, and read back by
 * element name.
 */
using Zenlavik.Engine;
using System.Xml.Linq;

namespace Zenlavik.DataController
{
    /// <summary>
    /// This class represents the part of a .sym file that is sent
    /// to the "Lucent" manager.  It represents a subset of the 
    /// files content.  Currently that is considered to be only the "References" tree.
    /// </summary>
    public class LibraryContent : XMLRegistered
    {
        public ContainerDictionary ContainerList;
        public MemberLinkList LinkList;

        public LibraryContent()
        {
        }

        //This is for the "References" tree.
        public LibraryContent(string fileName)
        {
            ContainerList = new ContainerDictionary("Sym");
            LinkList = new MemberLinkList("Sym");
            // The root link gets a null parent and display order 0. The new folder container is
            // then registered in ContainerList so that the link's child can be found by ID.
            MemberContainer container = LinkList.BuildRootNode(null, new MathFolder("References", MemberType.SymFolder), 0);
            ContainerList.AddContainer(container);
        }

        public LibraryContent(MemberLinkList linkList, MemberContainer rootNode)
        {
            // Both collections take the namespace of the root member, unlike the fixed "Sym" used
            // by the file-name constructor.
            ContainerList = new ContainerDictionary(rootNode.Member.MemberNamespace);
            LinkList = new MemberLinkList(rootNode.Member.MemberNamespace);
            foreach (MemberLink memberLink in linkList.ChildrenOf(rootNode))
            {
                // Each direct child of rootNode is wrapped in a new link with a null parent,
                // keeping its display order. rootNode itself is not copied, so the copied tree's
                // top level has no parent inside this object.
                MemberLink refreshedMemberLink = new MemberLink(null, memberLink.Child) { DisplayOrderId = memberLink.DisplayOrderId };
                AddTree(linkList, refreshedMemberLink);
            }
        }

        /// <summary>
        /// Expects elements named "ContainerDictionary" and "MemberLinkList" under xml, matching
        /// what ToXml appends.
        /// </summary>
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            XElement container = XMLHelper.GetElement("ContainerDictionary", xml);
            ContainerList = XMLHelper.BuildObject<ContainerDictionary>(container);

            container = XMLHelper.GetElement("MemberLinkList", xml);
            LinkList = XMLHelper.BuildObject<MemberLinkList>(container);
        }

        public override XElement ToXml()
        {
            XElement result = base.ToXml();

            result.Add(ContainerList.ToXml());
            result.Add(LinkList.ToXml());

            return result;
        }

        /// <summary>
        /// Same layout as ToXml, but the two collections contribute their debug forms.
        /// </summary>
        public override XElement ToDebugXml()
        {
            XElement result = base.ToXml();

            result.Add(ContainerList.ToDebugXml());
            result.Add(LinkList.ToDebugXml());

            return result;
        }

        /// <summary>
        /// The ContainsKey check adds a container reached through several links only once, while
        /// every link reached is added. Recursion follows the source link list, not the copy.
        /// </summary>
        private void AddTree(MemberLinkList linkList, MemberLink link)
        {
            if (!ContainerList.ContainsKey(link.Child.ID))
            {
                ContainerList.AddContainer(link.Child);
            }
            LinkList.Add(link);

            foreach (MemberLink childLink in linkList.ChildrenOf(link.Child))
            {
                AddTree(linkList, childLink);
            }
        }

        /// <summary>
        /// Finds the top-level links by their null parent, as left by either constructor, and
        /// points them at parent.
        /// </summary>
        public void SetParent(MemberContainer parent)
        {
            foreach (MemberLink memberLink in LinkList.ChildrenOf(null))
            {
                memberLink.Parent = parent;
            }
        }
    }
}
