/*
 * Tracks reference members and the owner each belongs to, and derives the order in which
 * referenced libraries are to be handled. Add and Delete keep a flat list of reference containers
 * in step with a list of owner/link pairs. UpdateLibraryOrder walks those pairs from a given owner
 * through the libraries it references. The status methods read or set MathReference.Status across
 * the flat list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public class ReferenceIndexer
    {
        /// <summary>
        /// Pairs an owner ID with the link to one reference member. The target ID is read from the
        /// reference on each access, and DocumentOrder and InProcess are scratch fields used only
        /// during ordering.
        /// </summary>
        private class ReferenceIDPair
        {
            public Guid OwnerId {get; private set;}
            public MemberLink Link;
            public MemberContainer Container {get {return Link.Child;}}
            public MathReference Reference {get{return  (MathReference)Container.Member;}}
            public Guid TargetId {get {return Reference.TargetID;}}
            public int DocumentOrder {get; set;}
            public bool InProcess;

            public ReferenceIDPair(Guid ownerId, MemberLink link)
            {
                Link = link;
                OwnerId = ownerId;
            }
        }

        private int docOrderIndex;
        private readonly List<MemberContainer> referenceList = new List<MemberContainer>();
        private readonly List<ReferenceIDPair> referencePairs = new List<ReferenceIDPair>();

        public ReferenceIndexer()
        {
        }

        /// <summary>
        /// Example: owner O refers to A and then B by DisplayOrderId, and A refers to B. The walk
        /// reaches A and numbers A→B as 0, then O→A as 1, then O→B as 2. Targets B, A, B reduce to
        /// [B, A], so a library comes after the libraries it refers to. Pairs never reached keep
        /// int.MaxValue and sort last.
        /// </summary>
        internal List<Guid> UpdateLibraryOrder(Guid ownerId)
        {
            docOrderIndex = 0;
            foreach (ReferenceIDPair pair in referencePairs)
            {
                // Resetting every pair first keeps numbers from an earlier call out of this one.
                pair.DocumentOrder = int.MaxValue;
                pair.InProcess = false;
            }
            SetDocumentOrdering(ownerId);
            List<Guid> orderedList = new List<Guid>();
            foreach (ReferenceIDPair pair in referencePairs.OrderBy(p => p.DocumentOrder))
            {
                if (!orderedList.Contains(pair.TargetId)) orderedList.Add(pair.TargetId);
            }
            return orderedList;
        }

        private void SetDocumentOrdering(Guid ownerId)
        {
            foreach (ReferenceIDPair pair in referencePairs.Where(i => i.OwnerId == ownerId).OrderBy(i => i.Link.DisplayOrderId))
            {
                // InProcess marks a pair as visited before recursing, so a cycle of references or
                // a library reached twice is walked only once.
                if (!pair.InProcess)
                {
                    pair.InProcess = true;
                    SetDocumentOrdering(pair.TargetId);
                    // The number is assigned after the recursive call returns, so every pair
                    // reached through the target gets a lower number.
                    pair.DocumentOrder = docOrderIndex++;
                }
            }
        }

        internal void Add(MemberLink link, MemberContainer owner)
        {
            if (link.Child.MemberType == MemberType.Reference)
            {
                referenceList.Add(link.Child);
                referencePairs.Add(new ReferenceIDPair(owner.ID, link));
            }
        }

        internal void Delete(MemberContainer container)
        {
            if (container.MemberType == MemberType.Reference)
            {
                referenceList.Remove(container);
                // Single throws if no pair, or more than one, holds this container.
                ReferenceIDPair pair = referencePairs.Single(p => p.Container == container);
                referencePairs.Remove(pair);
            }
        }

        public IEnumerable<MemberContainer> GetReferencesToLoad()
        {
            // ToList takes a snapshot, so callers can change statuses while going through the
            // result.
            return referenceList.Where(c => ((MathReference)c.Member).Status == ReferenceStatus.NotLoaded).ToList();
        }

        public void SetReferencesStatus(ReferenceStatus status)
        {
            foreach (MathReference reference in referenceList.Select(c => c.Member as MathReference))
            {
                reference.Status = status;
            }
        }

        internal bool Contains(Guid libraryId)
        {
            return referencePairs.Where(p => p.TargetId == libraryId).Any();
        }

        internal void RemoveLibraryReferences(Guid ownerID)
        {
            // ToList copies the matches so the pair list can be changed inside the loop. Only the
            // owner's direct references are removed, not those of the libraries it reaches.
            foreach (ReferenceIDPair pair in  referencePairs.Where(p => p.OwnerId == ownerID).ToList())
            {
                referencePairs.Remove(pair);
                referenceList.Remove(pair.Container);
            }
        }
    }
}
