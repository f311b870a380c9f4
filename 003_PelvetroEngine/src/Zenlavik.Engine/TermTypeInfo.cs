/*
 * Holds the type data for one term node of an expression tree during type inference, linked to its
 * parent through ParameterIndex and Level. A node is built in one of two ways. Either the term's
 * name is looked up in the type comparer, one consistent object definition is chosen and wrapped
 * in a TermTypeDefinition, or the type data of another node passed as firstOccurrence is taken
 * over. In the first case, a TypeVariableBuilder contributes equalities, term pairs and
 * conditions. BuildPairs pairs the term's result type with the type its parent expects at this
 * parameter position.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    /// <summary>
    /// The TermTypeInfo class contains the type definition assigned to a term. It is used in the type inference process, before type checking.
    /// </summary>
    internal class TermTypeInfo
    {
        /// <summary>
        /// Stays null when no usable definition is found; SetInferredDefinition can set it later.
        /// </summary>
        private TermTypeDefinition typeDef;
        #region Methods

        internal SymSettingList TypeVariables { get; set; }
        internal List<TypeCondition> Conditions;
        internal SymSettingList Equalities;
        internal List<MathInfo> TermPairs;
 

        /// <summary>
        /// Set when the name has a valid definition list but no definition in it is consistent with
        /// the expression.
        /// </summary>
        internal bool HasObjectDefinitionError;

        #endregion

        #region Objects

        internal MathInfo Expr { get; private set; }

        public TermTypeInfo Parent { get; private set; }

        internal bool IsVariableTerm;

        /// <summary>
        /// Index of this term as parameter to parent.
        /// </summary>
        internal int ParameterIndex { get; private set; }
        
        public int Level { get; private set; }

        public MathInfo EffectiveTypeDefinition { get; private set; }

        public MathInfo TypeDefinitionConditions { get; private set; }

        public DefinedTypeList DefinedTypes { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Shares the other node's TermTypeDefinition but gets a new DefinedTypeList built from its
        /// list instead of the same list object. Equalities, TermPairs, Conditions and
        /// TypeDefinitionConditions are not carried over.
        /// </summary>
        internal TermTypeInfo(MathInfo expr, TermTypeInfo firstOccurrence, TermTypeInfo parent, int paramIndex, int level)
        {
            Expr = expr;
            Parent = parent;
            ParameterIndex = paramIndex;
            IsVariableTerm = true;
            TypeDefinitionConditions = null;
            Level = level;
            typeDef = firstOccurrence.typeDef;
            EffectiveTypeDefinition = firstOccurrence.EffectiveTypeDefinition;
            if (firstOccurrence.DefinedTypes != null)
                DefinedTypes = new DefinedTypeList(firstOccurrence.DefinedTypes);
            // Takes the other node's variable flag, overriding the true set above.
            IsVariableTerm = firstOccurrence.IsVariableTerm;
        }

        internal TermTypeInfo(MathInfo expr, TermTypeInfo parent, int paramIndex, TypeVariableBuilder genericBuilder, 
            bool isVariable, int level, ITypeComparer typeComparer)
        {
            Expr = expr;
            Parent = parent;
            ParameterIndex = paramIndex;
            IsVariableTerm = true;
            Level = level;
            TypeDefinitionConditions = null;
            // The term counts as variable unless a definition is found.
            typeDef = BuildTypeDefinition(typeComparer);
            if (typeDef != null)
            {
                genericBuilder.Build(typeDef, isVariable, typeComparer);
                Equalities = genericBuilder.EqualityList;
                TermPairs = genericBuilder.TermPairs;
                Conditions = genericBuilder.Conditions;
                // Clears the builder's reference, so the builder no longer holds the list this
                // node now owns.
                genericBuilder.Conditions = null;
                EffectiveTypeDefinition = typeDef.EffectiveTypeDefinition;
                DefinedTypes = typeDef.DefinedTypes;
                TypeDefinitionConditions = typeDef.TypeDefConditions;
                IsVariableTerm = false;
            }
            if ( ! IsVariableTerm)
            {
                if (typeComparer.GetObjectDefinitionList(Expr.NameID) == null)
                    IsVariableTerm = true;
            }
        }

        /// <summary>
        /// Replaces the type definition with one built from an inferred definition. TypeDefInfo is
        /// initialized first because the TermTypeDefinition constructor reads it. Only the
        /// effective type and the defined types are refreshed; conditions, equalities and the
        /// variable flag stay as they were.
        /// </summary>
        internal void SetInferredDefinition(InferredObjectDefinition inferredDefinition, ITypeComparer typeComparer)
        {
            if (inferredDefinition.TypeDefInfo == null)
                inferredDefinition.InitializeTypeDefInfo(typeComparer);
            typeDef = new TermTypeDefinition(Expr, inferredDefinition, typeComparer);
            EffectiveTypeDefinition = typeDef.EffectiveTypeDefinition;
            DefinedTypes = typeDef.DefinedTypes;
        }

        #endregion

        /// <summary>
        /// At most one candidate is ever added, so ClosestStructure just returns it. Null comes
        /// back when the name has no valid list, when no definition is consistent (which also sets
        /// HasObjectDefinitionError), or when the chosen definition is invalid or a variable.
        /// </summary>
        private TermTypeDefinition BuildTypeDefinition(ITypeComparer typeComparer)
        {
            List<TermTypeDefinition> typeList = new List<TermTypeDefinition>();
            IObjectTypeList objTypeListSet = typeComparer.GetObjectDefinitionList(Expr.NameID);
            if (objTypeListSet != null && objTypeListSet.IsValid)
            {
                IEnumerable<IObjectDefinition> consistentObjDefs = objTypeListSet.ConsistentObjectDefinitions(Expr, true);
                // OrderBy on a bool puts false first, so a non-deprecated definition wins over a
                // deprecated one. Among equal definitions, the enumeration order decides.
                IObjectDefinition objDef = consistentObjDefs.OrderBy(objDef => objDef.IsDeprecated).FirstOrDefault();
                if (objDef != null)
                {
                    if (objDef.IsValid && !objDef.IsVariable)
                    {
                        // TypeDefInfo is created on demand and must exist before the
                        // TermTypeDefinition constructor reads it.
                        if (objDef.TypeDefInfo == null)
                        {
                            objDef.InitializeTypeDefInfo(typeComparer);
                            typeComparer.GetObjectDefinitionList(Expr.NameID);  // synchronize object data
                        }
                        typeList.Add(new TermTypeDefinition(Expr, objDef, typeComparer));
                    }
                }
                else
                    HasObjectDefinitionError = true;
            }
            if (typeList.Count > 0)
                return ClosestStructure(typeList);
            else
                return null;
        }

        /// <summary>
        /// Selects a list object definition if there is one, otherwise the definition with the fewest parameters 
        /// that is greater than or equal to the number of expression parameters.
        /// </summary>
        private TermTypeDefinition ClosestStructure(List<TermTypeDefinition> typeDefList)
        {
            // Example: with candidates of 1, 2 and 3 parameters and no list object, a 2-parameter
            // expression gets the 2-parameter definition. If every candidate has fewer parameters
            // than the expression, the result is null.
            if (typeDefList.Count == 1)
                return typeDefList[0];
            else
            {
                foreach (TermTypeDefinition t in typeDefList.Where(t => t.IsListObject))
                    return t;
                foreach (TermTypeDefinition t in typeDefList.OrderBy(t => t.ParameterCount))
                {
                    if (t.ParameterCount >= Expr.ParameterCount)
                        return t;
                }
                return null;
            }
        }

        /// <summary>
        /// Creates the left and right types, and subtype expression that pairs them. Based on the expression's association
        /// with its parent.
        /// </summary>
        public virtual IEnumerable<TermPair> BuildPairs(ITypeComparer typeComparer)
        {
            // ParameterIndex is 1-based, so the k-th argument reads Parent.DefinedTypes[k - 1];
            // the third argument uses element 2. At most one pair is yielded. No pair is made for
            // a root term, when the parent expects Object, or when both sides are undefined
            // variables.
            if (Parent != null && Parent.DefinedTypes.Count >= ParameterIndex)
            {
                DefinedType requiredDefinedType = Parent.DefinedTypes[ParameterIndex - 1];
                DefinedType resultDefinedType = DefinedTypes.ResultType;
                if ( ! requiredDefinedType.OriginalType.IsSameAs(Predefined.TypeObject))
                {
                    if (requiredDefinedType.Category != TypeCategory.UndefinedVariable 
                        || resultDefinedType.Category != TypeCategory.UndefinedVariable)
                    {
                        // The pair puts this term's result type first and the type the parent
                        // requires second.
                        yield return new TermPair(resultDefinedType, requiredDefinedType);
                    }
                }
            }
        }

        /// <summary>
        /// Only valid for a root term; a term with a parent throws SymException.
        /// </summary>
        public TermPair BuildPair(DefinedType requiredDefinedType)
        {
            if( Parent == null) return new TermPair(DefinedTypes.ResultType, requiredDefinedType);
            else throw new SymException("Invalid parent");
        }
        #region Public Methods

        /// <summary>
        /// Returns the object definition of the term's type definition.
        /// </summary>
        internal IObjectDefinition SelectObjectDefinition(MathInfo expr, MathInfo typeExpr, ITypeComparer typeComparer)
        {
            // The arguments are not used; the result is the definition chosen when typeDef was
            // built.
            return typeDef.GetObjectDefinition();
        }

        #endregion

        #region ToString and ToSym
        internal MathInfo ToSym(ITypeComparer typeComparer)
        {
            // The result has the form Tree(name, TypeSetting(name, effective type)), with a void
            // type.
            MathInfo name = new MathInfo(Expr.NameID, null, null, Expr.ExpressionType, typeComparer);
            List<MathInfo> exprList = new List<MathInfo> { name, typeDef.ToSym(typeComparer) };
            return new MathInfo(NamesCore.Tree, exprList, null, Predefined.TypeVoid, typeComparer);
        }

        public override string ToString()
        {
            // The Definitions field is always written as 1.
            return string.Format(
                "TermTypeInfo - {0}, Definitions = {1}, Level = {2}", 
                MathCommon.NameList.GetName(Expr.NameID), 
                1, 
                Level);
        }

        #endregion
    }
}
