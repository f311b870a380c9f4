/*
 * Represents a reference to a library as a Member named after the library's file name. Its
 * LibraryKey is saved as a nested XML element. Its status is set to NotLoaded when it is created
 * with a key and again on every load from XML.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace Zenlavik.Engine
{
    public class MathReference : Member
    {
        public Guid TargetID = Guid.Empty;

        public bool HasChanged;

        public int DefaultDisplayOrder;

        public LibraryKey LibraryId { get; private set; }

        public ReferenceStatus Status { get; set; }

        public string FileName
        {
            get
            {
                // LibraryId must be set; after the parameterless constructor it stays null until
                // FromXml runs.
                if (this.LibraryId.RelativeFileName != null)
                {
                    return new FileInfo(this.LibraryId.RelativeFileName).Name;
                }

                return "(none)";
            }
        }

        public override MemberType ExplorerNodeType => MemberType.Reference;

        public MathReference()
        {
        }

        public MathReference(LibraryKey libraryId, string memberNamespace)
            : base(libraryId.FileName, memberNamespace)
        {
            this.Status = ReferenceStatus.NotLoaded;
            LibraryId = libraryId;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            Status = ReferenceStatus.NotLoaded;

            XElement element = XMLHelper.GetElement("LibraryKey", xml);
            LibraryId = XMLHelper.BuildObject<LibraryKey>(element);
            // A missing or unreadable LibraryKey element yields an empty key, so LibraryId is
            // never null after loading.
            if (LibraryId == null)
            {
                LibraryId = new LibraryKey(null, null);
            }
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();
            xml.Add(LibraryId.ToXml());
            return xml;
        }

    }
}
