/*
 * Holds one open document: its file info, settings, library reference list and a DocumentLinkList
 * tree of member containers. The string constructor builds a new document by creating settings and
 * references and then calling SetupNewDocument to lay out the starting tree. A loaded document is
 * filled by FromXml instead, and ToXml writes the same elements back in the same order. HasChanged
 * is not stored here; it reads and writes the RootMember under the Root node, so ActiveLinkList
 * must be set before it is used.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
{
   public class ActiveDocument : XMLRegistered
   {
      public SymFileInfo FileInfo;
      public DocumentLinkList ActiveLinkList { get; private set; }

      public DocumentSettings Settings;
      public ReferenceList DocumentReferenceList { get; private set; }
      /// <summary>
      /// Expects the child of the Root node to hold a RootMember, which SetupNewDocument creates
      /// first.
      /// </summary>
      public bool HasChanged
      {
         get { return (ActiveLinkList.GetSingleNode(MemberType.Root).Child.Member as RootMember).HasChanged; }
         set { (ActiveLinkList.GetSingleNode(MemberType.Root).Child.Member as RootMember).HasChanged = value; }
      }

      /// <summary>
      /// Settings, the reference list and the link list stay null until FromXml sets them.
      /// </summary>
      public ActiveDocument() { }

      public ActiveDocument(string fileName)
      {
         FileInfo = new SymFileInfo(fileName, false, string.Empty, "");
         Settings = new DocumentSettings();
         DocumentReferenceList = new ReferenceList();
         // SetupNewDocument reads FileInfo and Settings, so both must be assigned before this
         // call.
         SetupNewDocument();
      }

      public IEnumerable<string> UsedNames(MemberContainer parentContainer)
      {
         foreach (var nextChild in ActiveLinkList.ChildrenOf(parentContainer))
            yield return nextChild.Child.Member.Name;
      }

      public override void FromXml(XElement xml)
      {
         base.FromXml(xml);
         var elem = XMLHelper.GetElement("DocumentSettings", xml);
         // A missing DocumentSettings or ReferenceList element falls back to a new empty object,
         // while the ContainerDictionary and MemberLinkList elements have no such fallback.
         Settings = elem != null ? elem.BuildObject<DocumentSettings>() : new DocumentSettings();

         elem = XMLHelper.GetElement("ReferenceList", xml);
         if (elem == null)
            DocumentReferenceList = new ReferenceList();
         else
            DocumentReferenceList = elem.BuildObject<ReferenceList>();

         elem = XMLHelper.GetElement("ContainerDictionary", xml);
         var containers = elem.BuildObject<ContainerDictionary>();
      
         elem = XMLHelper.GetElement("MemberLinkList", xml);
         MemberLinkList linkList = elem.BuildObject<MemberLinkList>();
         ActiveLinkList = new DocumentLinkList();
         // The loaded links are merged into a fresh DocumentLinkList rather than used directly.
         ActiveLinkList.Merge(linkList);
      }

      public override XElement ToXml()
      {
         var xml = new XElement("Document");
         xml.Add(Settings.ToXml());
         xml.Add(DocumentReferenceList.ToXml());

         // The container dictionary comes from the same content that is saved, and it is written
         // ahead of the links, which is the order FromXml reads them back.
         MemberLinkList contentToSave = ActiveLinkList.GetContentToSave();

         var containersToSave = contentToSave.GetContainers();
         xml.Add(containersToSave.ToXml());

         xml.Add(contentToSave.ToXml());
         return xml;
      }

      private void SetupNewDocument()
      {
         ActiveLinkList = new DocumentLinkList();

         var symRootNode = ActiveLinkList.BuildRootNode(null, new RootMember(new SymFileInfo(FileInfo)), 0);
         var mathFolder = ActiveLinkList.BuildRootNode(symRootNode, new MathFolder("Objects", MemberType.ObjectsRoot), 0);
         ActiveLinkList.BuildRootNode(mathFolder, new MathFolder("Library references", MemberType.ReferenceRoot), 1);
         ActiveLinkList.BuildFindReplace();

         var docModule = new DocumentModule("Document", "", Settings);
         var docModuleNode = new MemberContainer(docModule) { MemberType = MemberType.DocumentModule };

         // The Document module hangs directly under the root node, next to the Objects folder.
         var link = ActiveLinkList.Add(symRootNode, docModuleNode);
         link.DisplayOrderId = 1;

         // A freshly built document starts out flagged as changed.
         HasChanged = true;
      }

      public MemberLink AddLink(MemberContainer parent, MemberContainer child)
      {
         return ActiveLinkList.Add(parent, child);
      }

      /// <summary>
      /// Pushes this document's Settings into every DocumentModule container; containers whose
      /// member is not a DocumentModule are skipped.
      /// </summary>
      internal void InitializeSettings()
      {
         foreach(var nxtContainer in ActiveLinkList.GetByType(MemberType.DocumentModule))
         {
            var module = nxtContainer.Member as DocumentModule;
            if(module != null)
            {
               module.SetDocumentSettings(Settings);
            }
         }
      }
   }
}
