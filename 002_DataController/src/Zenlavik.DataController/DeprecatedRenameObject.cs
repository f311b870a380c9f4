/*
 * Couples a name ID with the name ID that replaces it for a deprecated entry.
 */
namespace Zenlavik.DataController
{
    class DeprecatedRenameObject
    {
        internal int NameID;
        internal int NewNameID;

        internal DeprecatedRenameObject(int nameId, int newNameId)
        {
            this.NameID = nameId;
            this.NewNameID = newNameId;
        }
    }
}
