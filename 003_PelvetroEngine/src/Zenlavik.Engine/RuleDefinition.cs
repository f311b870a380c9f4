using System.Collections.Generic;

namespace Zenlavik.Engine
{
    /// <summary>
    /// The kind of comparer is told apart by WhichComparer; IsValid is settable, so a comparer can
    /// be marked invalid after creation.
    /// </summary>
    public interface ITypeComparer
    {
        System.Guid Key { get; }

        bool IsValid { get; set; }
        WhichTypeComparer WhichComparer { get; }
        FunctionManager Functions { get; }                       // Used in the determining subtype and intersection
        MathInfo Declarations { get; }

        /// <summary>
        /// Returns TriState rather than bool so an undecided case can be reported as Maybe.
        /// </summary>
        TriState IsSubTypeTri(MathInfo subType, MathInfo parentType);     // True if no doubt it is a subtype
        TriState IsMapTri(MathInfo typeExpr);

        // Some useful extensions that can be used to run more advanced functions
        MathInfo TypeUnion(MathInfo type1, MathInfo type2);             // Uses the function finder to find the union intersection
        MathInfo TypeIntersection(MathInfo type1, MathInfo type2);      // Uses the function finder to find the union intersection

        IObjectTypeList GetObjectDefinitionList(int nameId);
        IObjectDefinition GetObjectDefinition(MathInfo expr);
        MathInfo GetTypeDefinition(MathInfo expr, DetailBuilder details);

        // Determines the harmonized instances of the type expression
        IEnumerable<MathInfo> GetTypeInstances(MathInfo typeExpr);

        MathInfo EvaluateType(MathInfo typeExpr);

        MathInfo SimplifyType(MathInfo typeExpr);

        IEnumerable<MathInfo> GetSubtypeConditions(MathInfo subtype, MathInfo parentType);

        void VerifyObjectBuildStatus(int exeFunctionNameId, IObjectTypeList objDef);         // Used by the subtype/supertype test

        bool IsMonoid(int nameId);

        // Executes a function
        MathInfo ExecuteFunction(int fnNameId, IEnumerable<MathInfo> paramList, DetailBuilder details = null);         // No parameters gives you undefined
    }
}
