/*
 * Answers questions about types for the engine. BaseTypeComparer holds the data provider and the
 * build index. It finds object definitions through the root namespace of a name and runs
 * type-level functions by creating a MathContext for each call. SymTypeComparer answers each type
 * question by wrapping the arguments in a call to a named type function and passing it through
 * ExecuteFunction. It then turns the result expression into a TriState or a sequence, expanding
 * List results into their elements. Declarations is substituted into type instance functions
 * before they run.
 */
using System;

using Pelvetro;

namespace Zenlavik.Engine
{
    public abstract class BaseTypeComparer : ITypeComparer
    {
        /// <summary>
        /// Set to a new Guid in the base constructor, so every instance has its own key, copies
        /// made through the protected constructor included.
        /// </summary>
        public Guid Key { get; protected set; }
        public bool IsValid { get; set; } = true;
        /// <summary>
        /// Starts as CoreNone. It is the argument passed to instance functions in GetTypeInstances.
        /// </summary>
        public MathInfo Declarations { get; protected set; } = Predefined.CoreNone;
        public FunctionManager Functions { get { return dataProvider.Functions; } }
        protected IObjectDataProvider dataProvider;
        protected IBuildData objectIndex;
        protected int totalWaitTime = 0;
        /// <summary>
        /// Reset to 0 by SymTypeComparer.VerifyObjectBuildStatus whenever it prioritizes a build.
        /// </summary>
        protected int currentWaitTime = 0;
        public BaseTypeComparer(IObjectDataProvider dataProvider, IBuildData objectIndex)
        {
            this.dataProvider = dataProvider;
            this.objectIndex = objectIndex;
            Key = Guid.NewGuid();
        }
        public abstract WhichTypeComparer WhichComparer { get; }
        public abstract TriState IsSubTypeTri(MathInfo subType, MathInfo parentType);
        public abstract TriState IsMapTri(MathInfo typeExpr);
        public abstract System.Collections.Generic.IEnumerable<MathInfo> GetTypeInstances(MathInfo typeExpr);
        public abstract MathInfo EvaluateType(MathInfo typeExpr);
        public abstract MathInfo SimplifyType(MathInfo typeExpr);
        public abstract MathInfo TypeUnion(MathInfo type1, MathInfo type2);
        public abstract MathInfo TypeIntersection(MathInfo type1, MathInfo type2);
        public abstract System.Collections.Generic.IEnumerable<MathInfo> GetSubtypeConditions(MathInfo subtype, MathInfo parentType);
        /// <summary>
        /// Looks up the list by the name's root namespace, so a name and the names nested under it
        /// share one definition list.
        /// </summary>
        public virtual IObjectTypeList GetObjectDefinitionList(int nameId)
        {
            int rootNameId = MathCommon.NameList.RootNamespace(nameId);
            return objectIndex.GetObjectDefinitionList(rootNameId);
        }
        /// <summary>
        /// Returns null when the root namespace has no list or the list has no definition matching
        /// expr.
        /// </summary>
        public virtual IObjectDefinition GetObjectDefinition(MathInfo expr)
        {
            IObjectDefinition definition = null;
            IObjectTypeList objDefinitionList = GetObjectDefinitionList(expr.NameID);
            if (objDefinitionList != null)
            {
                definition = objDefinitionList.GetObjectDefinition(expr);
            }
            return definition;
        }
        /// <summary>
        /// Wraps the definition's type in TypeDefinition1 when it has conditions and in
        /// TypeDefinition when it has none. Returns null when no definition is found.
        /// </summary>
        public MathInfo GetTypeDefinition(MathInfo expr, DetailBuilder details)
        {
            if (GetObjectDefinitionList(expr.NameID) != null)
            {
                IObjectDefinition definition = GetObjectDefinition(expr);
                if (definition != null)
                {
                    MathInfo typeDefinition = definition.TypeDefInfo;
                    MathInfo conditions = definition.TypeDefConditions;
                    if (conditions != null)
                    {
                        return new MathInfo(NamesCode.TypeDefinition1, MathCommon.GetParameters(typeDefinition, conditions), null, Predefined.TypeType, this);
                    }
                    else
                    {
                        return new MathInfo(NamesCode.TypeDefinition, MathCommon.GetParameters(typeDefinition), null, Predefined.TypeType, this);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// True if any definition in the name's root list is a monoid. False when no list exists.
        /// </summary>
        public bool IsMonoid(int nameId)
        {
            IObjectTypeList objDefinitionList = GetObjectDefinitionList(nameId);
            if (objDefinitionList != null)
            {
                foreach (IObjectDefinition objDefinition in objDefinitionList.Items)
                {
                    if (objDefinition.IsMonoid)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Does nothing by default; SymTypeComparer overrides it.
        /// </summary>
        public virtual void VerifyObjectBuildStatus(int exeFunctionNameId, IObjectTypeList objDef)
        {
        }
        /// <summary>
        /// Builds a new MathContext from the data provider and this comparer for every call, then
        /// runs the named type function with the given parameters.
        /// </summary>
        public MathInfo ExecuteFunction(int functionNameId, System.Collections.Generic.IEnumerable<MathInfo> paramList, DetailBuilder details = null)
        {
            MathContext mathContext = new MathContext(dataProvider, this);
            MathInfo result = mathContext.ExecuteTypeFunction(functionNameId, paramList, details);
            return result;
        }
    }
    public class SymTypeComparer : BaseTypeComparer
    {
        public SymTypeComparer(IObjectDataProvider dataProvider, IBuildData objectIndex)
            : base(dataProvider, objectIndex)
        {
        }
        /// <summary>
        /// Shares the source comparer's data provider and index. Key, IsValid and Declarations
        /// start over at their initial values.
        /// </summary>
        protected SymTypeComparer(SymTypeComparer symTypeComparer)
            : base(symTypeComparer.dataProvider, symTypeComparer.objectIndex)
        {
        }
        public override void VerifyObjectBuildStatus(int exeFunctionNameId, IObjectTypeList objDef)
        {
            // Only definitions that are neither SymInitialized nor BuildError are moved up in the
            // build order.
            if ((objDef.ClauseStatus != SymObjectStatus.SymInitialized) && (objDef.ClauseStatus != SymObjectStatus.BuildError))
            {
                objDef.PrioritizeBuild();
                currentWaitTime = 0;
            }
        }
        public override WhichTypeComparer WhichComparer { get { return WhichTypeComparer.SymTypeCompare; } }
        public override MathInfo TypeUnion(MathInfo type1, MathInfo type2)
        {
            // A null on either side gives null without evaluating anything; TypeIntersection below
            // has no such check.
            if ((type1 == null) || (type2 == null))
            {
                return null;
            }
            MathInfo resultType = new MathInfo(NamesCore.TypeUnion, MathCommon.GetParameters(type1, type2), null, Predefined.TypeType, this);
            // The union is flattened before it is handed to EvaluateType.
            resultType = resultType.Flatten();
            return ExecuteFunction(NamesSym.EvaluateType, MathCommon.GetParameters(resultType));
        }
        public override MathInfo TypeIntersection(MathInfo type1, MathInfo type2)
        {
            MathInfo resultType = new MathInfo(NamesCore.TypeIntersection, MathCommon.GetParameters(type1, type2), null, Predefined.TypeType, this);
            resultType = resultType.Flatten();
            return ExecuteFunction(NamesSym.EvaluateType, MathCommon.GetParameters(resultType));
        }
        public override TriState IsSubTypeTri(MathInfo subType, MathInfo parentType)
        {
            return ConvertTriState(ExecuteFunction(NamesSym.IsSubtypeTri, MathCommon.GetParameters(subType, parentType)));
        }
        public override TriState IsMapTri(MathInfo typeExpr)
        {
            return ConvertTriState(ExecuteFunction(NamesSym.IsMapTri, MathCommon.GetParameters(typeExpr)));
        }
        /// <summary>
        /// Only a result with no parameters named Yes or Maybe maps to Yes or Maybe. A null result,
        /// a result with parameters, or any other name gives No. Example: Maybe with no parameters
        /// maps to Maybe, and Yes with one parameter maps to No.
        /// </summary>
        private static TriState ConvertTriState(MathInfo resultExpr)
        {
            TriState ts;
            if ((resultExpr != null) && (resultExpr.ParameterCount == 0))
            {
                if (resultExpr.NameID == NamesCore.Yes)
                {
                    ts = TriState.Yes;
                }
                else if (resultExpr.NameID == NamesCore.Maybe)
                {
                    ts = TriState.Maybe;
                }
                else
                {
                    ts = TriState.No;
                }
            }
            else
            {
                ts = TriState.No;
            }
            return ts; 
        }
        /// <summary>
        /// A function that is also a redex runs with its own parameters after the placeholder
        /// substitution. Any other function runs with Declarations as its only argument. A
        /// non-function yields itself. List results are expanded into their elements, and a null
        /// result yields nothing.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<MathInfo> GetTypeInstances(MathInfo typeExpr)
        {
            if (IsInstanceFunction(typeExpr))
            {
                // The placeholder is replaced before the definition lookup, so the lookup and the
                // call both see the substituted expression.
                typeExpr = typeExpr.ReplaceMatching(Predefined.CoreDeclarationPlaceholder, Declarations);
                MathInfo resultExpr = null;
                if (GetObjectDefinition(typeExpr) != null)
                {
                    resultExpr = ExecuteFunction(typeExpr.NameID, typeExpr.Parameters);
                }
                if (resultExpr != null)
                {
                    if (resultExpr.NameID == NamesCode.List)
                    {
                        foreach (MathInfo expr in resultExpr)
                        {
                            yield return expr;
                        }
                    }
                    else
                    {
                        yield return resultExpr;
                    }
                }
            }
            else if (typeExpr.IsFunction)
            {
                MathInfo resultExpr = null;
                IObjectDefinition objDefinition = GetObjectDefinition(typeExpr);
                // Only definitions whose type definition takes exactly one parameter are called.
                // Declarations is passed as that one argument.
                if ((objDefinition != null) && (objDefinition.TypeDefinition.ParameterCount == 1))
                {
                    MathInfo parameter = Declarations;
                    resultExpr = ExecuteFunction(typeExpr.NameID, MathCommon.GetParameters(parameter));
                }
                if (resultExpr != null)
                {
                    if (resultExpr.NameID == NamesCode.List)
                    {
                        foreach (MathInfo expr in resultExpr)
                        {
                            yield return expr;
                        }
                    }
                    else
                    {
                        yield return resultExpr;
                    }
                }
            }
            else
            {
                yield return typeExpr;
            }
        }
        private bool IsInstanceFunction(MathInfo typeExpr)
        {
            return typeExpr.IsFunction && typeExpr.IsRedex;
        }
        public override MathInfo EvaluateType(MathInfo typeExpr)
        {
            return ExecuteFunction(NamesSym.EvaluateType, MathCommon.GetParameters(typeExpr));
        }
        public override MathInfo SimplifyType(MathInfo typeExpr)
        {
            // Evaluates first and falls back to the original expression when evaluation gives
            // null, then simplifies. The value returned is whatever SimplifyType gives, which may
            // be null.
            MathInfo simplifiedExpr = ExecuteFunction(NamesSym.EvaluateType, MathCommon.GetParameters(typeExpr)) ?? typeExpr;
            simplifiedExpr = ExecuteFunction(NamesSym.SimplifyType, MathCommon.GetParameters(simplifiedExpr));
            return simplifiedExpr;
        }
        public override System.Collections.Generic.IEnumerable<MathInfo> GetSubtypeConditions(MathInfo subtype, MathInfo parentType)
        {
            // Null entries are dropped, whether they come as a single result or as items of a
            // List.
            MathInfo results = ExecuteFunction(NamesSym.GetSubtypeConditions, MathCommon.GetParameters(subtype, parentType));
            if (results != null)
            {
                if (results.NameID == NamesCode.List)
                {
                    foreach (MathInfo result in results.Parameters)
                    {
                        if (result.NameID != NamesCode.Null)
                        {
                            yield return result;
                        }
                    }
                }
                else if (results.NameID != NamesCode.Null)
                {
                    yield return results;
                }
            }
        }
    }
}
