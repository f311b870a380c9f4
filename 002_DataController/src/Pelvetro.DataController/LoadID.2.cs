using System;

namespace Zenlavik.DataController
{
    public class LoadID
    {
        public static String LoadStringDivider = "|";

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

        public override int GetHashCode()
        {
            return LibraryID.GetHashCode() + ContainerID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            LoadID id = obj as LoadID;
            if (id != null)
            {
                if (!id.LibraryID.Equals(LibraryID))
                {
                    return false;
                }
                if (!id.ContainerID.Equals(ContainerID))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public String BuildLoadString(ActiveDocument doc)
        {
            var container = doc.ActiveLinkList.Get(LibraryID);

            if (container != null)
            {
                var libMember = container.Member as Engine.LibraryMember;
                if (libMember != null)
                {
                    return libMember.LibraryIdent.LibraryKey + LoadStringDivider + ContainerID;
                }
            }

            return ContainerID.ToString();
        }
    }
}
