/*
 * Models a document tree as parent–child links between member containers and answers questions
 * about that tree. DocumentLinkList finds the root, library, reference and find-replace nodes by
 * scanning link children. It walks upward through parents to find ancestors, build tooltips and
 * resolve module paths, and walks downward from the root to gather the links to save, leaving out
 * library subtrees. ContainerListByType is a snapshot built from those links that holds only the
 * members of one type, keyed by container ID.
 */
namespace Pelvetro.Engine
{
    public class ContainerListByType
    {
        public MemberType SelectedType;

        /// <summary>
        /// Keyed by container ID, so a container that appears at either end of several links is
        /// stored once.
        /// </summary>
        protected Dictionary<Guid, Member> memberList;

        public ContainerListByType(MemberType selected, IEnumerable<MemberLink> links)
        {
            this.SelectedType = selected;
            this.memberList = [];

            foreach (var link in links)
            {
                this.Add(link.Parent);
                this.Add(link.Child);
            }
        }

        private void Add(MemberContainer container)
        {
            // Null ends are skipped, because links built with no parent, such as the find-replace
            // link, have a null Parent.
            if (container is not null && container.MemberType == this.SelectedType)
            {
                this.memberList.TryAdd(container.ID, container.Member);
            }
        }

        public IEnumerator<Member> GetEnumerator()
        {
            return this.memberList.Values.GetEnumerator();
        }

        public Guid GetContainerID(Member member)
        {
            // Members are compared with ==, and Guid.Empty is returned when no entry matches.
            return this.memberList.Where((m) => m.Value == member).Select((m) => m.Key).FirstOrDefault();
        }

        public Dictionary<int, Member> GetNameSortedList()
        {
            var sortedDictionary = new Dictionary<int, Member>();
            foreach (var child in this.memberList.Values)
            {
                // Keyed by NameID, so Dictionary.Add throws if two members share a NameID; entries
                // keep insertion order, not NameID order.
                sortedDictionary.Add(child.NameID, child);
            }

            return sortedDictionary;
        }
    }

    public class DocumentLinkList : MemberLinkList
    {
        public DocumentLinkList() : base()
        {
        }

        public DocumentLinkList(DocumentLinkList originalList) : base()
        {
            // The new list holds the same link objects as the original, so later changes to a
            // link's Parent or Child show in both lists.
            foreach (var item in originalList.list)
            {
                this.list.TryAdd(item.Key, item.Value);
            }
        }

        protected override IEnumerable<MemberLink> SaveList()
        {
            return this.list.Values.ToList();
        }

        /// <summary>
        /// In cases where we need to clean up the file, remove stray nodes.
        /// Only keep the Expression List and the Settings List
        /// </summary>
        /// <returns></returns>
        public MemberLinkList GetContentToSave()
        {
            var linkList = new MemberLinkList();
            var rootLink = this.GetSingleNode(MemberType.Root);
            // Starts from the link that GetSingleNode returns for the Root type.
            AddTree(linkList, rootLink);

            return linkList;
        }

        public List<MemberContainer> GetLibraries()
        {
            return this.list.Where((l) => l.Value.Child.MemberType == MemberType.Library).Select((l) => l.Value.Child).ToList();
        }

        private void AddTree(MemberLinkList linkList, MemberLink link)
        {
            // A LibraryRoot child and its whole subtree are left out, so imported libraries are
            // not saved with the document content.
            if (link.Child.Member.ExplorerNodeType == MemberType.LibraryRoot)
            {
                return;
            }

            linkList.Add(link);

            foreach (var childLink in this.ChildrenOf(link.Child))
            {
                AddTree(linkList, childLink);
            }
        }

        public ContainerListByType GetContainerList(MemberType selectedType)
        {
            return new ContainerListByType(selectedType, this.list.Values);
        }

        public MemberContainer GetParent(MemberType selectedType, MemberContainer container)
        {
            MemberContainer parent = null;

            // Searches depth first: each direct parent is checked, then its ancestors, before the
            // next parent is tried; returns null when no ancestor has the requested type.
            foreach (var linkItem in this.ParentsOf(container))
            {
                if (linkItem.Parent is null) continue; // Skip invalid links instead of throwing

                if (linkItem.Parent.MemberType == selectedType)
                {
                    return linkItem.Parent;
                }

                parent = GetParent(selectedType, linkItem.Parent);
                if (parent is not null)
                {
                    return parent;
                }
            }

            return parent;
        }

        public IEnumerable<MemberContainer> GetAssignedNotationList(int notationNameId)
        {
            // Distinct makes a container that is the child of several matching links appear only
            // once.
            return this.list.Values
                .Where((l) => l.Child.Member is IAssignedNotation)
                .Where((l) => ((IAssignedNotation)l.Child.Member).NotationNameID == notationNameId)
                .Select((l) => l.Child)
                .Distinct();
        }

        public MemberContainer BuildFindReplace()
        {
            var container = new MemberContainer(new FindReplaceMember());
            // Linked with a null parent, so the new node cannot be reached from the root and
            // GetContentToSave leaves it out.
            this.Add(null, container);

            return container;
        }

        public MemberContainer GetRoot()
        {
            return this.list.Where((l) => l.Value.Child.MemberType == MemberType.Root).Select((l) => l.Value.Child).FirstOrDefault();
        }

        public MemberContainer GetReferencesRoot()
        {
            return this.list.Where((l) => l.Value.Child.MemberType == MemberType.ReferenceRoot).Select((l) => l.Value.Child).FirstOrDefault();
        }

        public MemberContainer GetLibraryRoot()
        {
            return this.list.Where((l) => l.Value.Child.MemberType == MemberType.LibraryRoot).Select((l) => l.Value.Child).FirstOrDefault();
        }

        public MemberContainer GetFindAndReplaceRoot()
        {
            var far = this.list.Where((l) => l.Value.Child.MemberType == MemberType.FindReplace).Select((l) => l.Value.Child).FirstOrDefault();
            // When no find-replace node exists, one is created and linked, so every later call
            // returns that same node.
            if (far is null)
            {
                //We've been seeing crashes here, so throwing this in here as a failsafe
                far = BuildFindReplace();
            }

            return far;
        }

        public string BuildToolTip(Guid? containerId)
        {
            if (containerId.HasValue)
            {
                var container = this.Get(containerId.Value);
                if (container is not null)
                {
                    var toolTip = container.Member.Name;
                    var parentLink = this.Parent(container);
                    // Each pass climbs one level: Parent of the previous parent gives a link whose
                    // Child is that parent, and that parent's name is prefixed unless it is the
                    // Root. For C under Folder under Root, the result is "Folder > C".
                    while (parentLink.Parent is not null)
                    {
                        parentLink = this.Parent(parentLink.Parent);
                        var parent = parentLink.Child.Member;
                        if (parent.ExplorerNodeType != MemberType.Root)
                        {
                            toolTip = parent.Name + " > " + toolTip;
                        }
                    }
                    return toolTip;
                }
            }

            // Returns an empty string when no ID is given or no container has that ID.
            return string.Empty;
        }

        public MemberContainer GetModule(string startupModule)
        {
            //Since the STARTUPMODULE property lets you put the whole path: Document/Test/Foo/Main
            //We need to split it, find each part, and then traverse/navigate the tree to find it.

            //We are normally assuming that the only actual parts on the StartupModule will be Folder and MathModuleDocument types.

            var pathParts = startupModule.Split('/');

            int pathIdx = 0;
            bool found;
            var rootMember = this.GetRoot();
            //Start our loop through the indices with the flag for while we want to break out.
            do
            {
                found = false;

                // For "Test/Main", the first pass finds the root's child "Test" and the second
                // finds "Main" under it; pathIdx then reaches 2 and the loop ends with found true.
                // Any part with no matching child ends the loop with found false.
                foreach (var linkItem in ChildrenOf(rootMember))
                {
                    //Do we match the next piece of the Path?
                    if (linkItem.Child.Member.Name == pathParts[pathIdx])
                    {
                        rootMember = linkItem.Child;
                        found = true;
                        pathIdx++;

                        //Our found must be true if we did match this path, so even when the for loop
                        //exits, the found flag ensures our DO WHile exits
                        break;
                    }
                }
            }
            while (pathIdx < pathParts.Length & found);

            // Only a fully matched path whose last node is a DocumentModule is returned; every
            // other case gives null.
            if (found && rootMember.Member.ExplorerNodeType == MemberType.DocumentModule)
            {
                return rootMember;
            }

            return null;
        }
    }
}
