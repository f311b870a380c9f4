/*
 * Provides object definitions whose type is built at run time from a type expression, and a list
 * type that exposes exactly one such definition through IObjectTypeList.
 * DynamicObjectDefinition.Get hands out shared instances from a static two-level cache, keyed
 * first by type expression and then by name id. Each constructor turns its input into a
 * MathTypeDefinition, marks the definition valid and leaves Key null. Because of that,
 * DynamicObjectTypeList.GetTypeDefinition finds nothing until a caller assigns Key.
 * InitializeTypeDefInfo and ToSym run type inference over the stored definition.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    /// <summary>
    /// Wraps a single DynamicObjectDefinition so it can be used wherever a list of object
    /// definitions is expected; Count is fixed at one and Items yields that one definition.
    /// </summary>
    public class DynamicObjectTypeList : IObjectTypeList
    {
        public int ObjectDefinitionVersion { get; private set; } = 1;
        public int NameID {
            get {
                return objDef.NameID;
            }
        }
        public bool IsFunction { get { return false; } }
        public bool IsDynamic { get { return false; } }
        public bool IsValid { get { return objDef.IsValid; } }
        public int Count
        {
            get
            {
                return 1;
            }
        }
        public SymObjectStatus ClauseStatus { get; set; }

        public IEnumerable<IObjectDefinition> Items
        {
            get
            {
                yield return objDef;
            }
        }

        private readonly DynamicObjectDefinition objDef;

        public DynamicObjectTypeList(DynamicObjectDefinition objDef)
        {
            this.objDef = objDef;
        }

        /// <summary>
        /// Matches only when typeKey is non-null and equal to the wrapped definition's Key. Since
        /// the constructors leave Key null, this returns null until Key has been set.
        /// </summary>
        public IObjectDefinition GetTypeDefinition(MathTypeKey typeKey)
        {
            return typeKey == null || !object.Equals(objDef.Key, typeKey) ? null : objDef;
        }

        /// <summary>
        /// Takes the first result of ConsistentObjectDefinitions, so it returns null whenever that
        /// method yields nothing, and it never returns a deprecated definition.
        /// </summary>
        public IObjectDefinition GetObjectDefinition(MathInfo expr)
        {
            return ConsistentObjectDefinitions(expr).FirstOrDefault();
        }

        /// <summary>
        /// Yields at most one definition. It yields nothing when the definition is invalid, is an
        /// instance extension, or is deprecated without includeDeprecated. Otherwise it yields the
        /// definition when it is a list object or when its type definition takes at least as many
        /// parameters as expr. For example, a two-parameter type definition matched against a
        /// three-parameter expr yields nothing unless IsListObject is set.
        /// </summary>
        public IEnumerable<IObjectDefinition> ConsistentObjectDefinitions(MathInfo expr, bool includeDeprecated = false)
        {
            if (!objDef.IsValid || objDef.IsInstanceExtension || (objDef.IsDeprecated && !includeDeprecated))
            {
                yield break;
            }

            if (objDef.IsListObject || objDef.TypeDefinition.ParameterCount >= expr.ParameterCount)
            {
                yield return objDef;
            }
        }

        public void GetClauses(List<MathInfo> exprParamTypes, MathFunction function,
            List<int> documentOrder, ITypeComparer typeComparer)
        {
        }

        public void PrioritizeBuild()
        {
        }

        /// <summary>
        /// Builds a List expression typed as Object from the ToSym form of each item, which here is
        /// a one-element list.
        /// </summary>
        public MathInfo ToSym(ITypeComparer typeComparer)
        {
            var items = Items.Select(objDef => objDef.ToSym(typeComparer));
            return new MathInfo(NamesCode.List, items, null, Predefined.TypeObject, typeComparer);
        }
    }

    /// <summary>
    /// Object definition built directly from a type expression; none of these constructors sets
    /// IsInstanceExtension, so it stays false.
    /// </summary>
    public class DynamicObjectDefinition : IObjectDefinition
    {
        /// <summary>
        /// Shared by all callers for the life of the process; entries are added here and never
        /// removed.
        /// </summary>
        static readonly ConcurrentDictionary<MathInfo, ConcurrentDictionary<int, DynamicObjectDefinition>> cache
    = new ConcurrentDictionary<MathInfo, ConcurrentDictionary<int, DynamicObjectDefinition>>();

        /// <summary>
        /// Returns the cached definition for this type expression and name id, creating and storing
        /// one when it is absent. Lookups depend on MathInfo's own equality and hash code for
        /// typeExpr.
        /// </summary>
        public static DynamicObjectDefinition Get(int nameId, MathInfo typeExpr)
        {
            DynamicObjectDefinition result;

            if (cache.TryGetValue(typeExpr, out var typeDict))
            {
                if (typeDict.TryGetValue(nameId, out var existing))
                {
                    result = existing;
                }
                else
                {
                    result = new DynamicObjectDefinition(nameId, typeExpr);
                    typeDict.TryAdd(nameId, result);
                }
            }
            else
            {
                result = new DynamicObjectDefinition(nameId, typeExpr);
                typeDict = new ConcurrentDictionary<int, DynamicObjectDefinition>();
                typeDict.TryAdd(nameId, result);
                cache.TryAdd(typeExpr, typeDict);
            }

            return result;
        }

        /// <summary>
        /// Builds a generic definition whose type is a single type variable named U in the
        /// Variables namespace. TypeDefInfo stays null until InitializeTypeDefInfo fills it.
        /// </summary>
        public DynamicObjectDefinition(int nameId)
        {
            NameID = nameId;
            var typeVarNameId = MathCommon.NameList.RegisterName("U", "Variables");
            var typeDefinitionExpr = new MathOnlyObj(NamesCode.TypeDefinition) {
                            new MathOnlyObj(typeVarNameId) };
            TypeDefinition = new MathTypeDefinition(typeDefinitionExpr);
            TypeDefInfo = null;
            IsValid = true;
        }

        public DynamicObjectDefinition(int nameId, MathInfo typeExpr)
        {
            NameID = nameId;
            BuildTypeDefinition(typeExpr);
        }

        /// <summary>
        /// Takes the type from typeDefExpr and only the boolean flags from objDef; objDef's own
        /// type definition and Key are not copied.
        /// </summary>
        public DynamicObjectDefinition(int nameId, MathOnlyObj typeDefExpr, IObjectDefinition objDef)
        {
            NameID = nameId;
            TypeDefinition = new MathTypeDefinition(typeDefExpr);
            TypeDefInfo = null;
            IsListObject = objDef.IsListObject;
            IsMonoid = objDef.IsMonoid;
            IsCommutative = objDef.IsCommutative;
            IsDeprecated = objDef.IsDeprecated;
            IsFunction = objDef.IsFunction;
            IsType = objDef.IsType;
            IsVariable = objDef.IsVariable;
            IsValid = true;
            Key = null;
        }

        /// <summary>
        /// A TypeCondition with exactly two parameters is split into type and conditions and stored
        /// as a two-parameter TypeDefinition1. Any other expression, including a TypeCondition with
        /// a different parameter count, becomes a one-parameter TypeDefinition with
        /// TypeDefConditions left unset.
        /// </summary>
        private void BuildTypeDefinition(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeCondition && typeExpr.ParameterCount == 2)
            {
                var typeDefinitionExpr =
                    new MathOnlyObj(NamesCode.TypeDefinition1) {
                        new MathOnlyObj(typeExpr.Parameter(1)),
                        new MathOnlyObj(typeExpr.Parameter(2)) };

                TypeDefinition = new MathTypeDefinition(typeDefinitionExpr);
                TypeDefInfo = typeExpr.Parameter(1);
                TypeDefConditions = typeExpr.Parameter(2);
            }
            else
            {
                var typeDefinitionExpr =
                    new MathOnlyObj(NamesCode.TypeDefinition) {
                        new MathOnlyObj(typeExpr) };

                TypeDefinition = new MathTypeDefinition(typeDefinitionExpr);
                TypeDefInfo = typeExpr;
            }

            IsValid = true;
            Key = null;
        }

        public int NameID { get; private set; }
        public bool IsListObject { get; private set; }
        public bool IsMonoid { get; private set; }
        public bool IsCommutative { get; private set; }
        public bool IsDeprecated { get; private set; }
        public bool IsFunction { get; private set; }
        public bool IsType { get; private set; }
        public bool IsVariable { get; private set; }
        public bool IsInstanceExtension { get; private set; }
        public MathTypeDefinition TypeDefinition { get; private set; }
        public MathInfo TypeDefInfo { get; private set; }
        public MathInfo TypeDefConditions { get; private set; }
        public bool IsValid { get; set; }

        /// <summary>
        /// Compatibility checks are not supported for dynamic definitions; every call throws
        /// NotSupportedException.
        /// </summary>
        public bool IsCompatibleType(MathInfo typeParam, int paramCount, ITypeComparer typeComparer)
        {
            throw new NotSupportedException();
        }

        public MathTypeKey Key { get; set; }

        /// <summary>
        /// Dynamic definitions expose no properties, so the sequence is always empty.
        /// </summary>
        public IEnumerable<ObjectProperty> GetProperties()
        {
            yield break;
        }

        /// <summary>
        /// Runs inference on the stored definition and reads the type from parameter 1. Conditions
        /// are taken only when inference returns two parameters; otherwise any earlier
        /// TypeDefConditions value is kept.
        /// </summary>
        public void InitializeTypeDefInfo(ITypeComparer typeComparer)
        {
            var result = TypeInferencer.Inference(TypeDefinition.TypeDefinition,
                typeComparer, null);
            TypeDefInfo = result.Parameter(1);
            if (result.ParameterCount == 2)
            {
                TypeDefConditions = result.Parameter(2);
            }
        }

        /// <summary>
        /// Describes this definition as an ObjectDefinition expression made of the name, the type
        /// definition and two None entries, and returns that expression after running it through
        /// type inference.
        /// </summary>
        public MathInfo ToSym(ITypeComparer typeComparer)
        {
            var nameExpr = MathCommon.NewObjectName(NameID);
            return TypeInferencer.Inference(new MathOnlyObj(NamesCore.ObjectDefinition) {
                nameExpr,
                TypeDefinition.TypeDefinition,
                new MathOnlyObj(NamesCore.None),
                new MathOnlyObj(NamesCore.None)
            }, typeComparer, null);
        }
    }
}
