/*
 * Answers type questions for the engine by looking up object definitions in an object index, while
 * derived comparers supply the actual type logic through the abstract members. Lookups always go
 * by a name's root namespace: the definition list is fetched first, and the single definition
 * comes from that list. Because these lookup methods are virtual, a derived comparer can intercept
 * them, and GetTypeDefinition and IsMonoid then see the overridden results. Type functions run
 * through a fresh MathContext bound to this comparer, so they also resolve definitions through any
 * overrides.
 */
using Pelvetro.Engine;
using Sym.IO;
using Sym.ObjectConstruction;

namespace Pelvetro.Engine
{
    #region BaseTypeComparer
    /// <summary>
    /// Must be inherited to implement the library of functions to get the type of an expression
    /// and to evaluate an expression.
    /// </summary>
    public abstract class BaseTypeComparer : ITypeComparer
    {
        #region Abstract public Methods

        public abstract WhichTypeComparer WhichComparer { get; }

        public abstract TriState IsSubTypeTri(MathInfo subType, MathInfo parentType);
        public abstract TriState IsMapTri(MathInfo typeExpr);
        public abstract IEnumerable<MathInfo> GetTypeInstances(MathInfo typeExpr);
        public abstract MathInfo EvaluateType(MathInfo typeExpr);
        public abstract MathInfo SimplifyType(MathInfo typeExpr);
        public abstract MathInfo TypeUnion(MathInfo type1, MathInfo type2);
        public abstract MathInfo TypeIntersection(MathInfo type1, MathInfo type2);
        public abstract IEnumerable<MathInfo> GetSubtypeConditions(MathInfo subtype, MathInfo parentType);


        #endregion

        #region Instance Fields and Properties

        /// <summary>
        /// Each instance has a unique key used as a hash key.
        /// </summary>
        public Guid Key { get; protected set; }

        public bool IsValid { get; set; } = true;

        /// <summary>
        /// Stays CoreNone until a derived comparer assigns its own declaration set.
        /// </summary>
        public MathInfo Declarations { get; protected set; } = Predefined.CoreNone;

        protected int totalWaitTime = 0;
        protected int currentWaitTime = 0;

        protected IObjectDataProvider dataProvider;
        protected IBuildData objectIndex;

        #endregion

        #region Constructor

        /// <summary>
        /// Instance Constructor
        /// </summary>
        public BaseTypeComparer(IObjectDataProvider dataProvider, IBuildData objectIndex)
        {
            this.dataProvider = dataProvider;
            this.objectIndex = objectIndex;

            // The Guid is made per instance, so two comparers built from the same provider and
            // index still get distinct keys.
            this.Key = Guid.NewGuid();
        }

        #endregion

        /// <summary>
        /// Comes straight from the data provider, so every comparer sharing a provider sees the
        /// same function manager.
        /// </summary>
        public FunctionManager Functions { get { return dataProvider.Functions; } }

        #region Type Definitions

        public virtual IObjectTypeList GetObjectDefinitionList(int nameId)
        {
            // Every name inside a namespace maps to its root, so all members of that namespace
            // share one definition list.
            int rootId = MathCommon.NameList.RootNamespace(nameId);
            return objectIndex.GetObjectDefinitionList(rootId);
        }

        /// <summary>
        /// Returns the object definition by searching the object index.
        /// </summary>
        public virtual IObjectDefinition GetObjectDefinition(MathInfo expr)
        {
            IObjectDefinition objDefInfo = null;
            // This goes through the virtual list lookup, so a derived comparer's own list is
            // searched here; the result is null when there is no list or the list has no match.
            var objectList = GetObjectDefinitionList(expr.NameID);
            if (objectList != null)
                objDefInfo = objectList.GetObjectDefinition(expr);

            return objDefInfo;
        }

        /// <summary>
        /// Returns the mathematical type definition of the object if one exists
        /// This is different from S_GetType which returns the value of the type that is determined by evaluating an expression
        /// </summary>
        public MathInfo GetTypeDefinition(MathInfo expr, DetailBuilder details)
        {
            if (GetObjectDefinitionList(expr.NameID) != null)
            {
                IObjectDefinition objDefInfo = GetObjectDefinition(expr);
                if (objDefInfo != null)
                {
                    MathInfo typeExpr = objDefInfo.TypeDefInfo;
                    MathInfo typeConditions = objDefInfo.TypeDefConditions;

                    // With conditions, the type definition carries two parameters, the type and
                    // its conditions, under TypeDefinition1; without conditions it carries only
                    // the type under TypeDefinition. Both results are typed as TypeType.
                    if (typeConditions != null)
                        return new MathInfo(NamesCode.TypeDefinition1, MathCommon.GetParameters(typeExpr, typeConditions, null, null, null),
                            null, Predefined.TypeType, this);
                    else
                        return new MathInfo(NamesCode.TypeDefinition, MathCommon.GetParameters(typeExpr, null, null, null, null),
                            null, Predefined.TypeType, this);

                }
            }

            return null;
        }

        public bool IsMonoid(int nameId)
        {
            var objectList = GetObjectDefinitionList(nameId);

            // A missing list gives false. Otherwise one monoid definition anywhere in the root
            // namespace's list is enough for true.
            if (objectList != null)
            {
                foreach (var objDef in objectList.Items)
                {
                    if (objDef.IsMonoid)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// This does nothing in this class, but it is virtual, so a derived comparer may override
        /// it.
        /// </summary>
        public virtual void VerifyObjectBuildStatus(int exeFunctionNameId, IObjectTypeList objDef)
        {

        }

        public MathInfo ExecuteFunction(int functionNameId, IEnumerable<MathInfo> paramList, DetailBuilder details = null)
        {
            // A new context is built on every call, with this instance as its comparer, so the
            // function's type queries come back through this object.
            MathContext context = new(dataProvider, this);
            return context.ExecuteTypeFunction(functionNameId, paramList, details);
        }

        #endregion
    }
    #endregion
}
