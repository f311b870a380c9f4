/*
 * Holds a library as a dictionary of member containers plus a list of parent-child member links,
 * and serialises both inside the base XMLRegistered element. One constructor starts a library with
 * a single References folder as its root. Another copies the subtree below a given node out of an
 * existing link list, walking it recursively through AddTree, and SetParent later hangs the copied
 * top-level links under a new parent.
 */
using System.Xml.Linq;

namespace Pelvetro.DataController
{
  public class LibraryContent : Engine.XMLRegistered
  {
    public ContainerDictionary ContainerList;
    public Engine.MemberLinkList LinkList;

    public LibraryContent()
    { }

    /// <summary>
    /// Starts with one parentless root container, built from a new References folder at display
    /// order 0 and registered in ContainerList.
    /// </summary>
    public LibraryContent(string fileName)
    {
      ContainerList = new ContainerDictionary("Pelvetro");
      LinkList = new Pelvetro.Engine.MemberLinkList();

      var rootNode = LinkList.BuildRootNode(null, 
                                            new Pelvetro.Engine.MathFolder("References", MemberType.Folder),
                                            0);
      ContainerList.AddContainer(rootNode);
    }

    public LibraryContent(Engine.MemberLinkList linkList, Engine.MemberContainer rootNode)
    {
      ContainerList = new ContainerDictionary(rootNode.Member.MemberNamespace);
      LinkList = new Pelvetro.Engine.MemberLinkList();
      // Only the links directly under rootNode are copied, each with a null parent and its
      // original DisplayOrderId, so the copy holds no link to rootNode. Deeper links are added by
      // AddTree as the same objects taken from linkList.
      foreach (Engine.MemberLink rootLink in linkList.ChildrenOf(rootNode))
      {
        Engine.MemberLink link = new(null,
                                      rootLink.Child)
        { DisplayOrderId = rootLink.DisplayOrderId };
        AddTree(linkList, link);
      }
    }

    public override void FromXml(XElement xml)
    {
      base.FromXml(xml);

      XElement ele = Engine.XMLHelper.GetElement("ContainerDictionary", xml);
      this.ContainerList = Engine.XMLHelper.BuildObject<ContainerDictionary>(ele);
      ele = Engine.XMLHelper.GetElement("MemberLinkList", xml);
      this.LinkList = Engine.XMLHelper.BuildObject<Engine.MemberLinkList>(ele);
    }

    public override XElement ToXml()
    {
      XElement ele = base.ToXml();
      ele.Add(this.ContainerList.ToXml());
      ele.Add(this.LinkList.ToXml());
      return ele;

    }

    public override XElement ToDebugXml()
    {
      XElement ele = base.ToXml();
      ele.Add(this.ContainerList.ToDebugXml());
      ele.Add(this.LinkList.ToDebugXml());
      return ele;
    }

    /// <summary>
    /// Adds a container only once per child ID but adds every link, so a member reached through two
    /// links gets one container and two links.
    /// </summary>
    void AddTree(Engine.MemberLinkList linkList, Engine.MemberLink link)
    {
      if (!this.ContainerList.ContainsKey(link.Child.ID))
      {
        this.ContainerList.AddContainer(link.Child);
      }

      this.LinkList.Add(link);

      foreach (Engine.MemberLink child in linkList.ChildrenOf(link.Child))
      {
        this.AddTree(linkList, child);
      }

    }

    /// <summary>
    /// Top-level links are the ones whose Parent is null, as the copying constructor leaves them;
    /// assigning parent reconnects each of them.
    /// </summary>
    public void SetParent(Engine.MemberContainer parent)
    {
      foreach (Engine.MemberLink rootLink in this.LinkList.ChildrenOf(null))
        rootLink.Parent = parent;

    }
  }
}
