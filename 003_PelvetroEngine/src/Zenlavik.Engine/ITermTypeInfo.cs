/*
 * Declares an internal contract for term type information, linked to a parent at a numbered level,
 * and an enum that selects between two type inferencer versions.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal interface ITermTypeInfo
    {
        int Level { get; }
        ITermTypeInfo Parent { get; }
        MathInfo EffectiveTypeDefinition { get; }
        DefinedTypeList DefinedTypes { get; }
        MathInfo TypeDefinitionConditions { get; }
        IEnumerable<TermPair> BuildPairs(ITypeComparer typeComparer);
        TermPair BuildPair(DefinedType requiredDefinedType);
    }

    public enum TypeInferencerVersion
    {
        Version39,
        Version40
    }
}
