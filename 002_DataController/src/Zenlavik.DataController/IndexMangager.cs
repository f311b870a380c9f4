/*
 * Keeps the lookup indexes for a document's content in step with edits to its member tree. Object,
 * expression and command indexers receive each object, expression or sketch as it is added,
 * changed or removed. The reference and library indexers track which references and libraries the
 * document uses. Initialize walks the tree below the SymEquDoc node once and indexes every content
 * link it finds. Libraries are indexed separately later, and LibraryIdList records which library
 * IDs have had their contents added, so each is indexed once until it is unindexed.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System.Collections.Generic;

namespace Zenlavik.DataController
{
    public class IndexManager : IIndexID
    {
        public ExpressionIndexer ExpressionIndex { get; }
        public ObjectIndexer ObjectIndex { get; }
        /// <summary>
        /// Command lookups by gesture or name ID go through this indexer. It is updated together
        /// with the object index on every object or property change below.
        /// </summary>
        private readonly CommandIndexer commandIndex;
        /// <summary>
        /// The four IIndexID values are forwarded from the object indexer rather than kept here.
        /// </summary>
        public int TypeIndexID { get { return ObjectIndex.TypeIndexID; } }
        public int NotationIndexID { get { return ObjectIndex.NotationIndexID; } }
        public int StyleIndexID { get { return ObjectIndex.StyleIndexID; } }
        public int NamespaceIndexID { get { return ObjectIndex.NamespaceIndexID; } }
        public ReferenceIndexer ReferenceIndex { get; private set; } = new ReferenceIndexer();
        public LibraryIndexer LibraryIndex { get; private set; } = new LibraryIndexer();
        /// <summary>
        /// Holds the IDs of libraries whose contents IndexLibraryTo has pushed into the indexers.
        /// UnIndexLibraryFrom removes an ID so that library can be indexed again.
        /// </summary>
        private readonly List<Guid> LibraryIdList = new List<Guid>();

        public IndexManager()
        {
            ObjectIndex = new ObjectIndexer();
            ExpressionIndex = new ExpressionIndexer();
            commandIndex = new CommandIndexer();
        }
        /// <summary>
        /// An object goes into three indexers: the object index keyed by container, item and owner,
        /// the expression index under the container's ID, and the command index using the item's
        /// inner Item with the owner.
        /// </summary>
        public void AddObjectToIndexer(ObjectModuleItem item, MemberContainer container, MemberContainer owner)
        {
            ObjectIndex.Add(container, item, owner);
            ExpressionIndex.AddObjectModuleItem(item, container.ID);
            commandIndex.Add(item.Item, owner);
        }

        public void DeleteObjectFromIndexer(ObjectModuleItem item)
        {
            // The object and command indexers are given item.Item and the expression indexer the
            // whole item, matching how AddObjectToIndexer registered them.
            ObjectIndex.Delete(item.Item);
            ExpressionIndex.DeleteObjectModuleItem(item);
            commandIndex.Delete(item.Item);
        }

        /// <summary>
        /// Only the object and command indexers are refreshed here; the expression index is left as
        /// it is.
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
        /// The same property object is removed and then added again, so the object index drops and
        /// rebuilds its entry for it before the command index is refreshed.
        /// </summary>
        public void ReplacePropertyExpr(ObjectProperty property, ModuleItem item, MemberContainer owner)
        {
            ObjectIndex.RemoveProperty(property, item);
            ObjectIndex.AddProperty(property, item);
            commandIndex.Update(item, owner);
        }

        public void AddExprToIndexer(MathOnlyObj expr, MemberContainer container)
        {
            ExpressionIndex.AddExpression(expr, container.ID);
        }
        public void DeleteExprFromIndexer(MathOnlyObj expr)
        {
            ExpressionIndex.Delete(expr);
        }
        /// <summary>
        /// Chooses by MemberType which indexers receive the container. Object definitions go into
        /// all three, math-only objects and sketch input go only into the expression index, and the
        /// listed structural types go into none. A type not named in the switch is also ignored,
        /// because there is no default branch.
        /// </summary>
        public void AddToIndexer(MemberContainer container, MemberContainer owner)
        {
            switch (container.MemberType)
            {
                case MemberType.ObjectDefinition:
                    ExpressionIndex.Add(container);
                    ObjectIndex.Add(container, owner);
                    commandIndex.Add(container, owner);
                    break;
                case MemberType.MathOnlyObj:
                    ExpressionIndex.Add(container);
                    break;
                case MemberType.SymEquDoc:
                case MemberType.LibraryMember:
                case MemberType.ReferenceMember:
                case MemberType.WorkspaceShortcuts:
                case MemberType.WorkspaceShortcut:
                case MemberType.SymGestureActionList:
                case MemberType.SymGestureAction:
                case MemberType.NameSpaceTreeMember:
                    break;
                case MemberType.SketchInput:
                    ExpressionIndex.Add(container);
                    break;
            }
        }

        /// <summary>
        /// Works like AddToIndexer for removal. SymEquDoc and LibraryMember are not listed, so like
        /// any other unlisted type they leave every index unchanged.
        /// </summary>
        public void DeleteFromIndexer(MemberContainer container)
        {
            switch (container.MemberType)
            {
                case MemberType.ObjectDefinition:
                    ExpressionIndex.Delete(container);
                    ObjectIndex.Delete(container);
                    commandIndex.Delete(container);
                    break;
                case MemberType.MathOnlyObj:
                    ExpressionIndex.Delete(container);
                    break;
                case MemberType.ReferenceMember:
                case MemberType.WorkspaceShortcuts:
                case MemberType.WorkspaceShortcut:
                case MemberType.SymGestureActionList:
                case MemberType.SymGestureAction:
                case MemberType.NameSpaceTreeMember:
                    break;
                case MemberType.SketchInput:
                    ExpressionIndex.Delete(container);
                    break;
            }
        }

        /// <summary>
        /// Each single add or delete method here checks the member type first and throws
        /// ApplicationException on a mismatch, before any index is touched.
        /// </summary>
        public void AddLibrary(MemberLink link, string locationKey)
        {
            if (link.Child.MemberType != MemberType.LibraryMember)
                throw new ApplicationException("Invalid type");
            LibraryIndex.Add(link, locationKey);
        }

        public void DeleteLibrary(MemberContainer container)
        {
            if (container.MemberType != MemberType.LibraryMember)
                throw new ApplicationException("Invalid type");
            LibraryIndex.Delete(container);
            // Besides dropping the library entry, every reference tied to the library's ID is
            // removed from the reference index.
            ReferenceIndex.RemoveLibraryReferences(container.ID);
        }
        public void AddReference(MemberLink link, MemberContainer owner)
        {
            if (link.Child.MemberType != MemberType.ReferenceMember)
                throw new ApplicationException("Invalid type");
            ReferenceIndex.Add(link, owner);
        }
        /// <summary>
        /// Unlike AddReference, this does no type check; whatever GetReferences returns for the
        /// owner is added.
        /// </summary>
        public void AddReferences(MemberLinkList linkList, MemberContainer owner)
        {
            IList<MemberLink> references = linkList.GetReferences(owner);
            foreach (MemberLink reference in references)
            {
                ReferenceIndex.Add(reference, owner);
            }
        }
        public void DeleteReference(MemberContainer container)
        {
            if (container.MemberType != MemberType.ReferenceMember)
                throw new ApplicationException("Invalid type");
            ReferenceIndex.Delete(container);
        }
        /// <summary>
        /// References are registered before the document content is indexed, and both use the
        /// SymEquDoc container as owner.
        /// </summary>
        public void Initialize(MemberLinkList linkList)
        {
            MemberContainer document = linkList.GetSingleNode(MemberType.SymEquDoc).Child;
            AddReferences(linkList, document);
            AddDocumentContent(linkList, document);
        }

        private void AddDocumentContent(MemberLinkList linkList, MemberContainer owner)
        {
            List<MemberLink> links = new List<MemberLink>();
            MemberLink documentLink = linkList.GetSingleNode(MemberType.SymEquDoc);
            GetLinks(documentLink, linkList, links);
            foreach (MemberLink link in links)
            {
                AddToIndexer(link.Child, owner);
            }
        }

        /// <summary>
        /// This is a pre-order depth-first walk. A link is collected before any of its descendants,
        /// the starting link is tested too, recursion goes as deep as the tree, and children are
        /// visited in the order ChildrenOf returns them.
        /// </summary>
        private void GetLinks(MemberLink currentLink, MemberLinkList linkList, List<MemberLink> links)
        {          
            if (IsContent(currentLink))
            {
                links.Add(currentLink);
            }
            IList<MemberLink> childLinks = linkList.ChildrenOf(currentLink.Child);
            foreach (MemberLink link in childLinks)
            {
                GetLinks(link, linkList, links);
            }
        }

        /// <summary>
        /// The test uses the member's ExplorerNodeType, whereas AddToIndexer and DeleteFromIndexer
        /// switch on the container's MemberType.
        /// </summary>
        private bool IsContent(MemberLink currentLink)
        {
            MemberType type = currentLink.Child.Member.ExplorerNodeType;
            if (type == MemberType.ObjectDefinition || type == MemberType.MathOnlyObj || type == MemberType.SketchInput)
                return true;
            return false;
        }
        /// <summary>
        /// The walk starts from the link that linkList.Parent returns for the library container, so
        /// the result is the content found below that link.
        /// </summary>
        private List<MemberLink> GetLibraryLinkList(MemberContainer libraryContainer, MemberLinkList linkList)
        {
            List<MemberLink> links = new List<MemberLink>();
            MemberLink libraryLink = linkList.Parent(libraryContainer);
            GetLinks(libraryLink, linkList, links);
            return links;
        }

        /// <summary>
        /// Removes every content item under the library from the indexers and forgets the library's
        /// ID, so a later UpdateIndexingAfterAddReference will index it again.
        /// </summary>
        internal void UnIndexLibraryFrom(MemberContainer libraryContainer, MemberLinkList linkList)
        {
            List<MemberLink> links = GetLibraryLinkList(libraryContainer, linkList);
            foreach (MemberLink link in links)
            {
                DeleteFromIndexer(link.Child);
            }
            LibraryIdList.Remove(libraryContainer.ID);
        }

        /// <summary>
        /// Indexes only libraries that LibraryIndex knows but LibraryIdList lacks. For example, if
        /// LibraryIndex holds A, B and C and LibraryIdList holds only A, then B and C are indexed
        /// and their IDs recorded, while A is skipped.
        /// </summary>
        internal void UpdateIndexingAfterAddReference(MemberLinkList linkList)
        {
            List<MemberContainer> libs = LibraryIndex.GetLibraryList();
            List<Guid> libIds = libs.Select(l => l.ID).ToList();
            List<Guid> idsNotIndexed = libIds.Where(r => !LibraryIdList.Contains(r)).ToList();

            foreach (Guid libraryId in idsNotIndexed)
            {
                MemberContainer container = linkList.Get(libraryId);
                IndexLibraryTo(container, linkList);
            }
        }

        /// <summary>
        /// Content under the library is indexed with the library container as owner, whereas
        /// Initialize uses the document. The ID is recorded only after every link has been added.
        /// </summary>
        private void IndexLibraryTo(MemberContainer libraryContainer, MemberLinkList linkList)
        {
            List<MemberLink> links = GetLibraryLinkList(libraryContainer, linkList);
            foreach (MemberLink link in links)
            {
                AddToIndexer(link.Child, libraryContainer);
            }
            LibraryIdList.Add(libraryContainer.ID);
        }

        /// <summary>
        /// Because this is an iterator, commandIndex.GetCommands is called only when enumeration
        /// starts, and again on each new enumeration.
        /// </summary>
        public IEnumerable<SymCommand> GetAllCommands()
        {
            IEnumerable<SymCommand> commands = commandIndex.GetCommands();
            foreach (var command in commands)
            {
                yield return command;
            }
        }

        internal SymCommand GetCommand(SymGesture gesture)
        {
            return commandIndex.GetCommand(gesture);
        }
        internal SymCommand GetCommand(int nameId)
        {
            return commandIndex.GetCommand(nameId);
        }

        /// <summary>
        /// The name IDs are fetched at once, but the name lookup and the culture-sensitive default
        /// string sort run lazily when the result is enumerated.
        /// </summary>
        internal IEnumerable<string> GetNamespaceList()
        {
            IList<int> nameIdList = ObjectIndex.GetNamespaceList();
            return nameIdList.Select(nameId => MathCommon.NameList.GetName(nameId)).OrderBy(name => name);
        }
        internal IEnumerable<MathInfo> GetTypeList(ITypeComparer typeComparer)
        {
            IList<MathInfo> typeList = ObjectIndex.GetTypeList(typeComparer);
            return typeList;
        }
    }
}
