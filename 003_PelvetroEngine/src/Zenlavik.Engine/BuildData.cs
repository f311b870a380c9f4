using System.Collections.Generic;

namespace Zenlavik.Engine
{
    /// <summary>
    /// Lookup takes an integer name id rather than a name string.
    /// </summary>
    public interface IBuildData
    {
        IEnumerable<IObjectTypeList> ObjectList { get; }

        // Provides the object list by name
        IObjectTypeList GetObjectDefinitionList(int nameId);
    }
}
