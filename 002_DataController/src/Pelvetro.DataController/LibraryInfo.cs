/*
 * Pairs a library link with its location ID; Container and Library read the link's current child
 * on each access, and Library casts its member to LibraryMember.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public class LibraryInfo
    {
        public MemberLink Link { get; private set; }
        public MemberContainer Container {  get { return Link.Child; } }
        public LibraryMember Library { get { return (LibraryMember)Link.Child.Member; } }
        public string LocationID { get; private set; }

        public LibraryInfo(MemberLink link, string locationId)
        {
            Link = link;
            LocationID = locationId;
        }
    }
}
