/*
 * Describes a single object definition keyed by a name ID: flags for list, monoid, commutative,
 * deprecated, function, type and variable kinds, its type definition and conditions, a
 * compatibility check against a type parameter and parameter count, its properties, and conversion
 * to MathInfo.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public interface IObjectDefinition
    {
        int NameID { get; }

        bool IsListObject { get; }

        bool IsMonoid { get; }

        bool IsCommutative { get; }

        bool IsDeprecated { get; }

        bool IsFunction { get; }

        bool IsType { get; }

        bool IsVariable { get; }

        MathTypeDefinition TypeDefinition { get; }
        
        MathInfo TypeDefInfo { get; }   

        MathInfo TypeDefConditions { get; }

        MathTypeKey Key { get; }

        bool IsValid { get; set; }

        bool IsCompatibleType(MathInfo typeParam, int paramCount, ITypeComparer typeComparer);

        IEnumerable<ObjectProperty> GetProperties();

        void InitializeTypeDefInfo(ITypeComparer typeComparer);         // Used in ObjectDefinition build to fix an error

        MathInfo ToSym(ITypeComparer typeComparer);
    }
}
