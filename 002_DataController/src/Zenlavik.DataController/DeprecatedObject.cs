/*
 * Couples a name ID with a parameter count to describe one deprecated entry.
 */
namespace Zenlavik.DataController
{
    class DeprecatedObject
    {
        internal int NameID;
        internal int ParameterCount;

        internal DeprecatedObject(int nameId, int paramCount)
        {
            this.NameID = nameId;
            this.ParameterCount = paramCount;
        }
    }
}
