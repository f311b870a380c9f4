/*
 * Tracks document-reference members and derives an order for the libraries they target. Add
 * records each DocumentReference link with its owner's ID and keeps referenceList and
 * referencePairs in step, and Delete and RemoveLibraryReferences remove from both.
 * UpdateLibraryOrder resets every pair and then walks depth-first from one owner, numbering each
 * pair only after its target's own references, so a library comes after the libraries it refers
 * to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.DataController {
	public class ReferenceIndexer {
		int docOrderIndex;

		class ReferenceIDPair {
			public ReferenceIDPair(Guid ownerId, MemberLink link ) {
				this.Link = link;
				this.OwnerId = ownerId;
             }

			public MemberLink Link;
			public MemberContainer Container => Link.Child;

			public MathReference Reference => ( MathReference)Container.Member;
			public Guid OwnerId { get; private set; }
			public Guid TargetId => Reference.TargetID;
			public int DocumentOrder { get; set; }

			public bool InProcess;
		}
		
		readonly List<MemberContainer> referenceList = new List<MemberContainer>();
		readonly List<ReferenceIDPair> referencePairs = new List<ReferenceIDPair>();

		public ReferenceIndexer() {
		}

		internal List<Guid> UpdateLibraryOrder(Guid ownerId ) {
			docOrderIndex = 0;
			foreach (var p in referencePairs) {
				// Pairs the walk never reaches keep MaxValue and sort last. Clearing InProcess
				// lets each pair be visited once per call, which also stops cycles from recursing
				// forever.
				p.DocumentOrder = Int32.MaxValue;
				p.InProcess = false;
            }
			SetDocumentOrdering(ownerId);
			var result = new List<Guid>();
			foreach( var p in referencePairs.OrderBy( p => p.DocumentOrder ) ) {
				// A target referenced from several owners is kept once, at its earliest position.
				if (!result.Contains(p.TargetId)) {
					result.Add(p.TargetId);
				}
            }
			return result;
        }

		private void SetDocumentOrdering(Guid ownerId ) {
			// Example: owner A refers to B and then C by DisplayOrderId, and B refers to D. The
			// walk gives B→D order 0, A→B order 1 and A→C order 2, so the result is D, B, C.
			foreach (var i in referencePairs.Where( i => i.OwnerId == ownerId).OrderBy( i => i.Link.DisplayOrderId ) ) {
				if (!i.InProcess) {
					i.InProcess = true;
					SetDocumentOrdering(i.TargetId);
					i.DocumentOrder = docOrderIndex++;
                }
			}
        }

		internal void Add(MemberLink link, MemberContainer owner) {
			if (link.Child.MemberType == MemberType.DocumentReference ) {
				referenceList.Add(link.Child);
				referencePairs.Add( new ReferenceIDPair( owner.ID, link ) );
			}
		}
		internal void Delete(MemberContainer container) {
			if (container.MemberType == MemberType.DocumentReference) {
				referenceList.Remove(container);
				// Single throws when no pair, or more than one pair, holds this container.
				var pair = referencePairs.Single(p => p.Container == container);
				referencePairs.Remove(pair);
			}
		}

		public IEnumerable<MemberContainer> GetReferencesToLoad() {
			// ToList hands the caller a snapshot, so later Add or Delete calls do not change it.
			return referenceList.Where(c => ( ( MathReference ) c.Member).Status == ReferenceStatus.Unknown ).ToList();
        }

		public void SetReferencesStatus( ReferenceStatus status ) {
			foreach (var r in referenceList.Select(c => c.Member as MathReference)) {
				r.Status = status;
			}
		}

		internal bool Contains(Guid libraryId) {
			return referencePairs.Where(p => p.TargetId == libraryId ).Count() > 0;
		}

		internal void RemoveLibraryReferences(Guid ownerID) {
			var r = referencePairs.Where(p => p.OwnerId == ownerID).ToList();
			foreach ( var p in r) {
				referencePairs.Remove(p);
				referenceList.Remove(p.Container);
            }
		}
	}
}
