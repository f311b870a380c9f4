/*
 * Layers user declarations over the definitions of an underlying comparer. On construction the
 * declarations are type-inferred with the underlying comparer, and the defined variables are
 * pulled out of the result. Those variables are grouped by root namespace into declared lists, and
 * each list wraps the predefined list for that namespace. Lookups for a namespace with
 * declarations are served from these lists, which update lazily against the inferred Declarations.
 * Any other namespace falls through to the base lookups.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

namespace Pelvetro.Engine
{
    public class DeclarationTypeComparer : SymTypeComparer
    {
        #region Fields and Properties

        /// <summary>
        /// Inference, context creation and lazy updates use this underlying comparer rather than
        /// this object.
        /// </summary>
        readonly ITypeComparer symTypeComparer;

        readonly MathOnlyObj declarations;
        readonly ConcurrentDictionary<int, DeclaredObjectTypeList> declaredObjects = new();

        #endregion

        #region Constructor

        public DeclarationTypeComparer(MathOnlyObj declarations, SymTypeComparer symTypeComparer)
            : base(symTypeComparer)
        {
            this.declarations = new MathOnlyObj(declarations);

            this.symTypeComparer = symTypeComparer;

            BuildDefinedTypes();
        }

        #endregion

        #region Methods

        public void BuildDefinedTypes()
        {
            TypeInferenceConfig config = new(Predefined.TypeDeclaration, TypeInferenceProcessing.All);
            // Declarations must be set before the variable list is built, because
            // BuildDefinedVariableList passes it to the type function.
            Declarations = TypeInferencer.Inference(declarations, symTypeComparer, config);

            var definedVariables = BuildDefinedVariableList();
            foreach (MathInfo nxtVariable in definedVariables)
            {
                int rootId = MathCommon.NameList.RootNamespace(nxtVariable.NameID);
                DeclaredObjectTypeList singleObjectDefList;

                // Variables sharing a root namespace go into one list. Only the first variable of
                // a root creates the list.
                if (declaredObjects.TryGetValue(rootId, out singleObjectDefList))
                {
                    singleObjectDefList.Add(nxtVariable);
                    continue;
                }

                // The base lookup is called directly because the override would consult
                // declaredObjects, which is still being filled.
                IObjectTypeList predefinedDefList = base.GetObjectDefinitionList(rootId);
                singleObjectDefList = new DeclaredObjectTypeList(rootId, predefinedDefList);
                singleObjectDefList.Add(nxtVariable);
                declaredObjects.TryAdd(rootId, singleObjectDefList);
            }
        }

        public void Initialize()
        {
            Declarations = TypeInferencer.Inference(declarations, this, null);
        }

        #region Type Query

        public override IObjectDefinition GetObjectDefinition(MathInfo expr)
        {
            int rootId = MathCommon.NameList.RootNamespace(expr.NameID);

            if (declaredObjects.TryGetValue(rootId, out var declaredTypeList))
            {
                IObjectDefinition objDefInfo = declaredTypeList.GetObjectDefinition(expr);

                // A definition that is Pending or InProgess is brought up to date first. If it
                // still isn't Complete afterwards, null is returned, so callers never get a
                // half-built declaration.
                if (objDefInfo is DeclaredObjectDefinition declaredObjDef &&
                   (declaredObjDef.Status == DeclaredObjDefStatus.Pending || declaredObjDef.Status == DeclaredObjDefStatus.InProgess))
                {
                    MathContext context = new(dataProvider, symTypeComparer);
                    declaredObjDef.Update(context, Declarations);

                    if (declaredObjDef.Status != DeclaredObjDefStatus.Complete)
                        return null;
                }

                // Once a root has declarations, this result is final and there is no fallback to
                // the base lookup, even when it is null.
                return objDefInfo;
            }

            return base.GetObjectDefinition(expr);
        }

        public override IObjectTypeList GetObjectDefinitionList(int nameId)
        {
            int rootId = MathCommon.NameList.RootNamespace(nameId);

            if (declaredObjects.TryGetValue(rootId, out var declaredTypeList))
            {
                var objTypeList = declaredTypeList;
                // Every fetch of a declared list updates it against the current Declarations
                // before it is handed back.
                objTypeList.Update(dataProvider, symTypeComparer, Declarations);
                return objTypeList;
            }

            return base.GetObjectDefinitionList(rootId);
        }

        #endregion

        #endregion

        #region Support Functions

        /// <summary>
        /// The type function returns either a List expression, whose elements are gathered, or a
        /// single variable. A null result yields an empty set, and the HashSet drops repeated
        /// variables.
        /// </summary>
        private HashSet<MathInfo> BuildDefinedVariableList()
        {
            HashSet<MathInfo> retVarList = new();
            MathInfo varInfo = ExecuteFunction(NamesSym.GetDefinedTypeList, MathCommon.GetParameters(Declarations, null, null, null, null), null);

            if (varInfo != null)
            {
                if (varInfo.NameID == NamesCode.List)
                {
                    foreach (MathInfo nxtVar in varInfo)
                        retVarList.Add(nxtVar);
                }
                else
                    retVarList.Add(varInfo);
            }

            return retVarList;
        }
        #endregion
    }
}
