/*
 * Wraps an object definition for display in object-browser results: the ID, name, namespace and
 * type expression are all read live from the definition.
 */
using Zenlavik.Engine;
using static Zenlavik.Engine.MathCommon;

namespace Zenlavik.WPF
{

    public class OBResultItem
    {
        public int NameID { get { return ObjectDefinition.NameID; } }
        public string Name { get { return NameList.GetName(NameID); } }
        public string Namespace { get { return NameList.GetNamespaceName(NameID); } }
        /// <summary>
        /// Goes two levels deep, from the definition's type definition to the expression that type
        /// definition holds.
        /// </summary>
        public MathOnlyObj TypeDefinition { get  { return ObjectDefinition.TypeDefinition.TypeDefinition; } }
        public IObjectDefinition ObjectDefinition { get; }

        public OBResultItem(IObjectDefinition objDef)
        {
            ObjectDefinition = objDef;
        }

        public override string ToString()
        {
            return string.Format("OBResultItem - {0}", Name);
        }
    }
}
