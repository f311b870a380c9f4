/*
 * Identifies a library container by a pair of GUIDs and carries a load string, built from the
 * active document, that reference tables use. Equality and hashing use only the two GUIDs, so
 * instances whose load strings differ still compare equal and share a dictionary or set slot.
 */
using Pelvetro.Engine;
using System;

namespace Pelvetro.DataController
{
    public class LoadID
    {
        public static string LoadStringDivider = "|";
        public Guid LibraryID;
        public Guid ContainerID;
        public string LoadString;

        public LoadID(Guid libraryID, Guid containerID, ActiveDocument doc)
        {
            LibraryID = libraryID;
            ContainerID = containerID;
            LoadString = BuildLoadString(doc);
        }

        public LoadID(Guid libraryID, Guid containerID)
        {
            LibraryID = libraryID;
            ContainerID = containerID;
            LoadString = string.Empty;
        }

        /// <summary>
        /// Sums the two GUID hashes, which keeps hashing consistent with Equals because both use
        /// the same two fields.
        /// </summary>
        public override int GetHashCode()
        {
            return LibraryID.GetHashCode() + ContainerID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is LoadID other)
            {
                if (!other.LibraryID.Equals(this.LibraryID))
                {
                    return false;
                }

                if (!other.ContainerID.Equals(this.ContainerID))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the load string that reference tables will use to load libraries.
        /// </summary>
        /// <returns>String build using library key and container id.</returns>
        public string BuildLoadString(ActiveDocument doc)
        {
            // Looks the library up in the document's active link list; if it is found and holds a
            // LibraryMember the result is key, divider and container, so key K and container G
            // give "K|G", otherwise only the container GUID text is returned.
            MemberContainer lib = doc.ActiveLinkList.Get(LibraryID);
            if (lib != null)
            {
                if (lib.Member is LibraryMember libMember)
                {
                    return $"{libMember.LibraryIdent.LibraryKey}{LoadStringDivider}{ContainerID}";
                }
            }

            return ContainerID.ToString();
        }
    }
}
