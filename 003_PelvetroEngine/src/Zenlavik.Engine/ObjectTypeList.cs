/*
 * Groups the definitions that share a name ID and records their build progress in SymObjectStatus,
 * whose members run from Uninitialized through TypesInitialized, SymInitialized and SymTyped, with
 * BuildError last.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public enum SymObjectStatus
    {
        Uninitialized = 0,
        TypesInitialized,
        SymInitialized,
        SymTyped,
        BuildError,
    }

    public interface IObjectTypeList
    {
        int NameID { get; }

        bool IsFunction { get; }

        /// <summary>
        /// A default interface implementation, so any implementer that does not override it reports
        /// false.
        /// </summary>
        bool IsDynamic => false;

        bool IsValid { get; }

        int Count { get; }

        SymObjectStatus ClauseStatus { get; set; }

        IEnumerable<IObjectDefinition> Items { get; }

        IObjectDefinition GetObjectDefinition(MathInfo expr);

        IEnumerable<IObjectDefinition> ConsistentObjectDefinitions(MathInfo expr, bool includeDeprecated = false);

        void GetClauses(List<MathInfo> exprParamTypes, MathFunction function, List<int> documentOrder, ITypeComparer typeComparer);

        void PrioritizeBuild();

        MathInfo ToSym(ITypeComparer typeComparer);
    }
}
