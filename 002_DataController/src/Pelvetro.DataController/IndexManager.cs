/*
 * Coordinates the document's indexes for references, libraries, object definitions, expressions
 * and commands, and forwards the type, notation, style and namespace index IDs from the object
 * index. Initialize indexes the references owned by the root, then every content member found by
 * walking the link tree below it. Single edits call the Add, Delete and Reindex methods, which fan
 * out to the object, expression and command indexes. Libraries are registered through AddLibrary,
 * but their content is indexed only when UpdateIndexingAfterAddReference finds library IDs not yet
 * in libraryIdList, and the library container is then the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
{
    public class IndexManager : IIndexID
    {
        public ReferenceIndexer LibraryReferenceIndex { get; }
        public LibraryIndexer LibraryIndex { get; }
        public ExpressionIndexer ExpressionIndex { get; }
        public ObjectIndexer ObjectIndex { get; }
        public int TypeIndexID => ObjectIndex.TypeIndexID;
        public int NotationIndexID => ObjectIndex.NotationIndexID;
        public int StyleIndexID => ObjectIndex.StyleIndexID;
        public int NamespaceIndexID => ObjectIndex.NamespaceIndexID;

        /// <summary>
        /// Commands are reached from outside only through GetAllCommands and GetCommand.
        /// </summary>
        private readonly CommandIndexer commandIndex;
        /// <summary>
        /// IDs of libraries whose content has been indexed; compared with LibraryIndex to find
        /// libraries still waiting to be indexed.
        /// </summary>
        private readonly List<Guid> libraryIdList = new List<Guid>();

        public IndexManager()
        {
            LibraryReferenceIndex = new ReferenceIndexer();
            LibraryIndex = new LibraryIndexer();
            ObjectIndex = new ObjectIndexer();
            ExpressionIndex = new ExpressionIndexer();
            commandIndex = new CommandIndexer();
        }

        /// <summary>
        /// Expressions are tagged with the container's ID, so deleting the container later drops
        /// them too; owner goes only to the object and command indexes.
        /// </summary>
        public void AddObjectToIndexer(ObjectModuleItem item, MemberContainer container,
            MemberContainer owner)
        {
            ObjectIndex.Add(container, item, owner);
            ExpressionIndex.AddObjectModuleItem(item, container.ID);
            commandIndex.Add(item.Item, owner);
        }

        public void DeleteObjectFromIndexer(ObjectModuleItem item)
        {
            ObjectIndex.Delete(item.Item);
            ExpressionIndex.DeleteObjectModuleItem(item);
            commandIndex.Delete(item.Item);
        }

        /// <summary>
        /// Only the object and command indexes are refreshed for the item.
        /// </summary>
        public void ReindexObject(ModuleItem item, MemberContainer owner)
        {
            ObjectIndex.ReindexObject(item);
            commandIndex.Update(item, owner);
        }

        public void AddModuleItemProperty(ObjectProperty objProperty, ModuleItem item, MemberContainer owner)
        {
            ObjectIndex.AddProperty(objProperty, item);
            commandIndex.Update(item, owner);
        }

        public void DeleteModuleItemProperty(ObjectProperty objProperty, ModuleItem item, MemberContainer owner)
        {
            ObjectIndex.RemoveProperty(objProperty, item);
            commandIndex.Update(item, owner);
        }

        /// <summary>
        /// Removing and then re-adding the same property object makes the object index rebuild its
        /// entry for it; the item's commands are then updated.
        /// </summary>
        public void ReplacePropertyExpr(ObjectProperty property, ModuleItem item,
            MemberContainer owner)
        {
            ObjectIndex.RemoveProperty(property, item);
            ObjectIndex.AddProperty(property, item);
            commandIndex.Update(item, owner);
        }

        public void AddExprToIndexer(MathOnlyObj expr, 
            MemberContainer container)
        {
            ExpressionIndex.AddExpression(expr, container.ID);
        }

        public void DeleteExprFromIndexer(MathOnlyObj expr, MemberContainer container)
        {
            ExpressionIndex.Delete(expr);
        }

        /// <summary>
        /// Object modules go to the expression, object and command indexes, while document and
        /// unit-test modules go to the expression index only. Any other member type is ignored.
        /// </summary>
        public void AddToIndexer(MemberContainer container,
            MemberContainer owner)
        {
            switch (container.MemberType) {
                case MemberType.ObjectModule:
                    ExpressionIndex.Add(container);
                    ObjectIndex.Add(container, owner);
                    commandIndex.Add(container, owner);
                    break;

                case MemberType.DocumentModule:
                    ExpressionIndex.Add(container);
                    break;

                case MemberType.UnitTest:
                    ExpressionIndex.Add(container);
                    break;
            }
        }

        /// <summary>
        /// Reverses AddToIndexer per member type, removing entries by container.
        /// </summary>
        public void DeleteFromIndexer(MemberContainer container)
        {
            switch (container.MemberType) {
                case MemberType.ObjectModule:
                    ExpressionIndex.Delete(container);
                    ObjectIndex.Delete(container);
                    commandIndex.Delete(container);
                    break;

                case MemberType.DocumentModule:
                    ExpressionIndex.Delete(container);
                    break;

                case MemberType.UnitTest:
                    ExpressionIndex.Delete(container);
                    break;
            }
        }

        /// <summary>
        /// Accepts only Library or Plugin children and throws ApplicationException otherwise,
        /// before anything changes. Only the library index is updated here; the library's content
        /// is indexed later by UpdateIndexingAfterAddReference.
        /// </summary>
        public void AddLibrary(MemberLink link, string locationKey)
        {
           MemberContainer container = link.Child;
            if (container.MemberType != MemberType.Library && container.MemberType != MemberType.Plugin) {
                throw new ApplicationException("Invalid type");
            }
            LibraryIndex.Add(link, locationKey);
        }

        /// <summary>
        /// After removing the library entry, asks the reference index to remove the references tied
        /// to this library's ID.
        /// </summary>
        public void DeleteLibrary(MemberContainer container)
        {
            if (container.MemberType != MemberType.Library && container.MemberType != MemberType.Plugin) {
                throw new ApplicationException("Invalid type");
            }

            LibraryIndex.Delete(container);
            LibraryReferenceIndex.RemoveLibraryReferences(container.ID);
        }

        public void AddReference(MemberLink link,
            MemberContainer owner)
        {
            if (link.Child.MemberType != MemberType.Reference)
            {
                throw new ApplicationException("Invalid type");
            }
            LibraryReferenceIndex.Add(link, owner);
        }

        /// <summary>
        /// Unlike AddReference, makes no type check; the owner's references are copied into a list
        /// before the loop.
        /// </summary>
        public void AddReferences(MemberLinkList linkList,
            MemberContainer owner)
        {
            List<MemberLink> referenceLinks = linkList.GetReferences(owner).ToList();
            foreach (MemberLink nxtLink in referenceLinks) {
                LibraryReferenceIndex.Add(nxtLink, owner);
            }
        }

        public void DeleteReference(MemberContainer container)
        {
            if (container.MemberType != MemberType.Reference) {
                throw new ApplicationException("Invalid type");
            }
            LibraryReferenceIndex.Delete(container);
        }

        /// <summary>
        /// The root comes from the list's single Root node. References are added before the content
        /// walk.
        /// </summary>
        public void Initialize(MemberLinkList linkList)
        {
            MemberContainer root = linkList.GetSingleNode(MemberType.Root).Child;
            AddReferences(linkList, root);
            AddDocumentContent(linkList, root);
        }

        /// <summary>
        /// All content, however deep, is indexed with the root as owner rather than its nearest
        /// parent.
        /// </summary>
        private void AddDocumentContent(MemberLinkList linkList, MemberContainer owner)
        {
            List<MemberLink> contentLinks = new List<MemberLink>();
            GetLinks(linkList.GetSingleNode(MemberType.Root), linkList, contentLinks);
            foreach (var nxtLink in contentLinks) {
                AddToIndexer(nxtLink.Child, owner);
            }
        }

        /// <summary>
        /// Depth-first with a parent before its children. A content link is collected and its
        /// children are still searched, so content under folders or under other content is found.
        /// Example: a root with a folder holding two document modules yields both modules, in the
        /// order ChildrenOf returns them.
        /// </summary>
        private static void GetLinks(MemberLink currentLink, MemberLinkList linkList,
            List<MemberLink> links)
        {
            if (IsContent(currentLink)) {
                links.Add(currentLink);
            }
            foreach(MemberLink nxtLink in linkList.ChildrenOf(currentLink.Child)) {
                GetLinks(nxtLink, linkList, links);
            }
        }

        /// <summary>
        /// Tests the member's ExplorerNodeType, while AddToIndexer switches on the container's
        /// MemberType.
        /// </summary>
        private static bool IsContent(MemberLink currentLink)
        {
            switch (currentLink.Child.Member.ExplorerNodeType) {
                case MemberType.DocumentModule:
                case MemberType.UnitTest:
                case MemberType.ObjectModule:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the walk at the link whose child is the library container, so the library node
        /// itself is tested and then everything below it.
        /// </summary>
        private static List<MemberLink> GetLibraryLinkList(MemberContainer libraryContainer,
            MemberLinkList linkList)
        {
            List<MemberLink> contentLinks = new List<MemberLink>();
            GetLinks(linkList.Parent(libraryContainer), linkList, contentLinks);
            return contentLinks;
        }

        /// <summary>
        /// After deleting the content, the library ID is dropped from libraryIdList, so a later
        /// UpdateIndexingAfterAddReference indexes it again if LibraryIndex still lists it.
        /// </summary>
        internal void UnIndexLibraryFrom(MemberContainer libraryContainer,
            MemberLinkList linkList)
        {
            List<MemberLink> linkListToRemove = GetLibraryLinkList(libraryContainer, linkList);
            foreach (MemberLink nxtLink in linkListToRemove) {
                DeleteFromIndexer(nxtLink.Child);
            }
            libraryIdList.Remove(libraryContainer.ID);
        }

        /// <summary>
        /// Example: if LibraryIndex lists libraries A and B and only A is in libraryIdList, only B
        /// is looked up in linkList and indexed.
        /// </summary>
        internal void UpdateIndexingAfterAddReference(MemberLinkList linkList)
        {
            List<Guid> indexerLibraryIDList = LibraryIndex.GetLibraryList().Select(l => l.ID).ToList();
            List<Guid> newLibraryIDs = indexerLibraryIDList.Where(r => !libraryIdList.Contains(r)).ToList();
            foreach(Guid libraryId in newLibraryIDs) {
                MemberContainer libraryContainer = linkList.Get(libraryId);
                IndexLibraryTo(libraryContainer, linkList);
            }
        }

        /// <summary>
        /// The ID is recorded after indexing, so the next update does not index this library twice.
        /// </summary>
        private void IndexLibraryTo(MemberContainer libraryContainer,
            MemberLinkList linkList)
        {
            List<MemberLink> linkListToIndex = GetLibraryLinkList(libraryContainer, linkList);
            foreach (MemberLink nxtLink in linkListToIndex) {
                AddToIndexer(nxtLink.Child, libraryContainer);
            }
            libraryIdList.Add(libraryContainer.ID);
        }

        /// <summary>
        /// Lazy, so commands are read from the command index only as the caller enumerates.
        /// </summary>
        public IEnumerable<PelvetroCommand> GetAllCommands()
        {
            foreach(PelvetroCommand nxt in commandIndex.GetCommands()) {
                yield return nxt;
            }
        }

        internal PelvetroCommand GetCommand(PelvetroGesture gesture)
        {
            return commandIndex.GetCommand(gesture);
        }

        internal PelvetroCommand GetCommand(int nameId)
        {
            return commandIndex.GetCommand(nameId);
        }

        /// <summary>
        /// Maps namespace name IDs to their names and sorts them with the default string comparer.
        /// </summary>
        internal IEnumerable<string> GetNamespaceList()
        {
            return ObjectIndex.GetNamespaceList().Select(nameId => MathCommon.NameList.GetName(nameId)).OrderBy(name => name);
        }

        internal IEnumerable<MathInfo> GetTypeList(ITypeComparer typeComparer)
        {
            return ObjectIndex.GetTypeList(typeComparer);
        }
    }
}
