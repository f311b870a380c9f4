/*
 * Collects the distinct members of one MemberType that appear as a parent or a child in a set of
 * links, keyed by their container ID. The constructor does all the filtering. After that the
 * object only enumerates the members, maps a member back to its container ID, or rekeys the
 * members by name ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    public class ContainerListByType
    {
        protected Dictionary<Guid, Member> memberList;

        public MemberType SelectedType;

        public ContainerListByType(MemberType selected, IEnumerable<MemberLink> links)
        {
            SelectedType = selected;

            this.memberList = new Dictionary<Guid, Member>();
            // Both ends of each link are checked; null ends, ends of another type and IDs already
            // collected are skipped.
            foreach (MemberLink link in links)
            {
                Add(link.Parent);
                Add(link.Child);
            }
        }

        private void Add(MemberContainer container)
        {
            if (container != null)
            {
                if (container.MemberType == SelectedType)
                {
                    if (!this.memberList.ContainsKey(container.ID))
                    {
                        this.memberList.Add(container.ID, container.Member);
                    }
                }
            }
        }

        public IEnumerator<Member> GetEnumerator()
        {
            return this.memberList.Values.GetEnumerator();
        }

        /// <summary>
        /// Compares members by reference and returns Guid.Empty when the member is not held.
        /// </summary>
        public Guid GetContainerID(Member member)
        {
            return this.memberList.Where(m => m.Value == member).Select(m => m.Key).FirstOrDefault();
        }

        public Dictionary<int, Member> GetNameSortedList()
        {
            Dictionary<int, Member> list = new Dictionary<int, Member>();

            foreach (var item in this.memberList.Values)
            {
                // Two members sharing a NameID make Dictionary.Add throw ArgumentException.
                list.Add(item.NameID, item);
            }

            return list;
        }
    }
}
