using System.Xml.Linq;

namespace Pelvetro.Engine
{
    /// <summary>
    /// The notation assigned to a module or folder (a name in the Notations namespace).
    /// Without one the notation is automatic (NamesNotation.Automatic), and nothing is saved.
    /// </summary>
    public class AssignedNotation : Member
    {
        public AssignedNotation() : base(NamesNotation.Automatic)
        {
        }

        public AssignedNotation(int nameId) : base(nameId)
        {
        }

        public bool Automatic
        {
            get { return NameID == NamesNotation.Automatic; }
        }

        /// <summary>
        /// Reads the notation saved in the member's xml (automatic if there is none).
        /// </summary>
        public static AssignedNotation Build(XElement memberXml)
        {
            var notation = new AssignedNotation();
            var notationXml = XMLHelper.GetElement(nameof(AssignedNotation), memberXml);
            if (notationXml != null)
            {
                notation.FromXml(notationXml);
            }
            return notation;
        }
    }
}
