/*
 * Holds one open document: its member link tree, file info and display settings, and turns it to
 * and from XML. The file-name constructor builds a fixed starting tree: a root member, an
 * "Objects" folder under it, a "References" folder under that, and a "Document" settings module
 * under the root. FromXml rebuilds the tree from a saved MemberLinkList, and ToXml writes the
 * settings, container dictionary and link list. HasChanged is stored on the root member, so the
 * tree must exist before the flag is read or set. InitializeSettings pushes this document's
 * Settings into each DocumentModule in the tree.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Zenlavik.Engine;

namespace Zenlavik.DataController
{
   public class ActiveDocument : XMLRegistered
   {
      /// <summary>
      /// Replaced as a whole by SetupNewDocument or FromXml, and never built anywhere else.
      /// </summary>
      public Zenlavik.Engine.DocumentLinkList ActiveLinkList { get; private set; }
      public Zenlavik.Engine.PelvetroFileInfo FileInfo;
      public Zenlavik.VisualDisplay.DocumentSettings Settings;

      /// <summary>
      /// Has no field of its own: it reads and writes the flag on the RootMember found under the
      /// root item node.
      /// </summary>
      public bool HasChanged
      {
         get
         {
            var member = ActiveLinkList.GetSingleNode(Zenlavik.Engine.MemberType.RootItem).Child.Member;
            var root = member as Engine.RootMember;
            return root.HasChanged;
         }
         set
         {
            var member = ActiveLinkList.GetSingleNode(Zenlavik.Engine.MemberType.RootItem).Child.Member;
            var root = member as Engine.RootMember;
            root.HasChanged = value;
         }
      }

      /// <summary>
      /// Leaves every field unset, so FromXml must run before HasChanged, ToXml or UsedNames are
      /// used.
      /// </summary>
      public ActiveDocument()
      {

      }

      public ActiveDocument(string fileName)
      {
         // FileInfo and Settings must be set before SetupNewDocument, which copies FileInfo into
         // the root member and hands Settings to the document module.
         FileInfo = new Engine.PelvetroFileInfo(fileName, false, string.Empty, "");
         Settings = new VisualDisplay.DocumentSettings();
         SetupNewDocument();
      }

      /// <summary>
      /// Lazy: the names of the direct children of parentContainer are read only as the caller
      /// enumerates, and repeated names are not removed.
      /// </summary>
      public IEnumerable<string> UsedNames(Zenlavik.Engine.MemberContainer parentContainer)
      {
         foreach (var nxtLink in ActiveLinkList.ChildrenOf(parentContainer))
         {
            yield return nxtLink.Child.Member.Name;
         }
      }

      public override void FromXml(XElement xml)
      {
         base.FromXml(xml);

         XElement file = XMLHelper.GetElement("DocumentSettings", xml);
         // If the saved XML has no DocumentSettings element, default settings are used.
         Settings = file != null ? XMLHelper.BuildObject<Zenlavik.VisualDisplay.DocumentSettings>(file) : new VisualDisplay.DocumentSettings();

         XElement cDictionary = XMLHelper.GetElement("ContainerDictionary", xml);
         var containerDictionary = XMLHelper.BuildObject<Zenlavik.Engine.ContainerDictionary>(cDictionary);

         XElement linkListXml = XMLHelper.GetElement("MemberLinkList", xml);
         Engine.MemberLinkList linkList = XMLHelper.BuildObject<Engine.MemberLinkList>(linkListXml);

         // The loaded links are merged into a fresh DocumentLinkList rather than used directly.
         ActiveLinkList = new Engine.DocumentLinkList();
         ActiveLinkList.Merge(linkList);
      }

      public override XElement ToXml()
      {
         // Child elements are named DocumentSettings, ContainerDictionary and MemberLinkList,
         // matching the names FromXml looks up.
         XElement root = new XElement("Document");
         root.Add(Settings.ToXml());

         Zenlavik.Engine.MemberLinkList linkList = ActiveLinkList.GetContentToSave();
         // The container dictionary comes from the same save list, so it matches the links written
         // below.
         Zenlavik.Engine.ContainerDictionary containerDictionary = linkList.GetContainers();

         root.Add(containerDictionary.ToXml());

         root.Add(linkList.ToXml());

         return root;
      }

      private void SetupNewDocument()
      {
         ActiveLinkList = new Zenlavik.Engine.DocumentLinkList();

         Zenlavik.Engine.MemberContainer root = ActiveLinkList.BuildRootNode(null, new Zenlavik.Engine.RootMember(new Zenlavik.Engine.PelvetroFileInfo(FileInfo)), 0);
         // Builds the fixed folders in order: "Objects" under the root, then "References" under
         // "Objects"; find/replace is built only once these exist.
         Zenlavik.Engine.MemberContainer objectsRoot = ActiveLinkList.BuildRootNode(root, new Zenlavik.Engine.MathFolder("Objects", Zenlavik.Engine.MemberType.ObjectDefinition), 0);
         Zenlavik.Engine.MemberContainer unused = ActiveLinkList.BuildRootNode(objectsRoot, new Zenlavik.Engine.MathFolder("References", Zenlavik.Engine.MemberType.ClauseReference), 1);
         ActiveLinkList.BuildFindReplace();

         Zenlavik.VisualDisplay.DocumentModule doc = new VisualDisplay.DocumentModule("Document", "", Settings);
         Zenlavik.Engine.MemberContainer linkedDoc = new Zenlavik.Engine.MemberContainer(doc) { MemberType = Zenlavik.Engine.MemberType.FixedFolder };
         Zenlavik.Engine.MemberLink link = ActiveLinkList.Add(root, linkedDoc);
         // The link's DisplayOrderId is set after Add because Add creates the link.
         link.DisplayOrderId = 1;     //ensures the document settings are the first optional item in the tree view

         // Set last because the setter needs the root node built above; a new document starts out
         // marked as changed.
         HasChanged = true;
      }

      public Zenlavik.Engine.MemberLink AddLink(Zenlavik.Engine.MemberContainer parent, Zenlavik.Engine.MemberContainer child)
      {
         Zenlavik.Engine.MemberLink link = ActiveLinkList.Add(parent, child);
         return link;
      }

      internal void InitializeSettings()
      {
         // Only DocumentModule members among the FixedFolder items get the settings, and any other
         // members are skipped.
         foreach (var nxt in ActiveLinkList.GetByType(Zenlavik.Engine.MemberType.FixedFolder))
         {
            var member = nxt.Member as Zenlavik.VisualDisplay.DocumentModule;
            if (member != null)
            {
               member.SetDocumentSettings(this.Settings);
            }
         }
      }
   }
}
