/*
 * Represents a unit test member that holds a list of unit test entries and an assigned notation,
 * and saves both to and from XML. Cloning goes through ToXml and then FromXml, so any state that
 * is not serialized is lost in the copy.
 */
using System.Xml.Linq;

namespace Zenlavik.Engine
{
    public class UnitTest : Member, IAssignedNotation
    {
        private const string unitTestListXmlElement = "UnitTestList";

        private AssignedNotation notationName;

        public System.Collections.Generic.List<UnitTestInfo> UnitTests;

        #region Constructor

        /// <summary>
        /// Leaves UnitTests and notationName null, so FromXml must run before ToXml or
        /// NotationNameID are used.
        /// </summary>
        public UnitTest()
        {
        }

        /// <summary>
        /// Starts with one default unit test entry and a default notation.
        /// </summary>
        public UnitTest(string name, string namespaceName) : base(name, namespaceName)
        {
            UnitTests = new System.Collections.Generic.List<UnitTestInfo>()
                            {new UnitTestInfo(MathCommon.NewUnitTest())};
            notationName = new AssignedNotation();
        }

        #endregion

        public override MemberType ExplorerNodeType
        {
            get { return MemberType.UnitTest; }
        }


        #region Xml Functions

        /// <summary>
        /// Does nothing, so find-and-replace leaves unit tests unchanged.
        /// </summary>
        public override void FindAndReplace(FindItem findItem)
        {
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            notationName = AssignedNotation.Build(xml);
            XElement unitTestListXml = xml.Element(unitTestListXmlElement);
            UnitTests = XMLHelper.DeserializeList<UnitTestInfo>(unitTestListXml);
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();
            // An automatic notation is left out of the XML, so FromXml must rebuild notationName
            // from an element that may not contain one.
            if (!notationName.Automatic) xml.Add(notationName.ToXml());
            xml.Add(XMLHelper.SerializeList(UnitTests, unitTestListXmlElement));
            return (xml);
        }

        #endregion

        public override Member CloneMe()
        {
            var copy = new UnitTest();
            copy.FromXml(ToXml());
            return (copy);
        }

        public int NotationNameID
        {
            get { return notationName.NameID; }
        }

        public void SetNotation(int nameId)
        {
            notationName = new AssignedNotation(nameId);
        }
    }
}
