/*
 * Holds the type information for one term of an expression tree during type inference: its parent
 * term, its 1-based position among the parent's parameters, its depth and the type definition
 * chosen for it. A first occurrence of a term looks up object definitions through the
 * ITypeComparer and picks one. It wraps that choice in a TermTypeDefinition and lets the
 * TypeVariableBuilder derive equalities, term pairs and conditions. Repeated occurrences copy the
 * first occurrence's definition instead. BuildPairs and BuildPair link this term's result type to
 * the type its parent expects or to a required type, and ToSym renders the chosen type as a
 * symbolic expression.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    internal class TermTypeInfo
    {
        /// <summary>
        /// Null when no usable object definition was found; ToSym and SelectObjectDefinition
        /// dereference it.
        /// </summary>
        private TermTypeDefinition typeDef;

        internal MathInfo Expr { get; private set; }
        public TermTypeInfo Parent { get; private set; }
        public int Level { get; private set; }
        public MathInfo EffectiveTypeDefinition { get; private set; }
        public MathInfo TypeDefinitionConditions { get; private set; }
        public DefinedTypeList DefinedTypes { get; private set; }

        /// <summary>
        /// 1-based, because BuildPairs reads the parent's defined type at ParameterIndex - 1.
        /// </summary>
        internal int ParameterIndex { get; private set; }
        internal List<TypeCondition> Conditions;
        internal SymSettingList Equalities;
        internal List<MathInfo> TermPairs; 
        /// <summary>
        /// Set only when the comparer has a valid definition list for the name but none of its
        /// definitions is consistent with the expression.
        /// </summary>
        internal bool HasObjectDefinitionError;
        internal bool IsVariableTerm;

        /// <summary>
        /// For a repeated occurrence, shares the first occurrence's definition and effective type
        /// but builds its own DefinedTypeList from it rather than sharing the reference.
        /// Equalities, TermPairs, Conditions and TypeDefinitionConditions stay unset.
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
            {
                DefinedTypes = new DefinedTypeList(firstOccurrence.DefinedTypes);
            }

            IsVariableTerm = firstOccurrence.IsVariableTerm;
        }

        internal TermTypeInfo(MathInfo expr, TermTypeInfo parent, int paramIndex, TypeVariableBuilder genericBuilder, bool isVariable, int level, ITypeComparer typeComparer)
        {
            Expr = expr;
            Parent = parent;
            ParameterIndex = paramIndex;
            // Starts as a variable term and becomes non-variable only when a type definition is
            // built.
            IsVariableTerm = true;

            Level = level;
            TypeDefinitionConditions = null;

            typeDef = BuildTypeDefinition(typeComparer);
            if (typeDef != null)
            {
                genericBuilder.Build(typeDef, isVariable, typeComparer);
                Equalities = genericBuilder.EqualityList;
                TermPairs = genericBuilder.TermPairs;
                Conditions = genericBuilder.Conditions;
                // Clears the builder's reference, so the conditions list taken above is no longer
                // reachable through the builder.
                genericBuilder.Conditions = null;
                EffectiveTypeDefinition = typeDef.EffectiveTypeDefinition;
                DefinedTypes = typeDef.DefinedTypes;
                TypeDefinitionConditions = typeDef.TypeDefConditions;
                IsVariableTerm = false;
            }

            // A generic type if we could not find a valid object definition
            if (!IsVariableTerm)
            {
                IObjectTypeList objDefList = typeComparer.GetObjectDefinitionList(Expr.NameID);
                if(objDefList == null)
                {
                    IsVariableTerm = true;
                }
            }
        }

        /// <summary>
        /// Replaces the term's definition with an inferred one, initialising its type info on first
        /// use. TypeDefinitionConditions, Equalities and Conditions keep their earlier values.
        /// </summary>
        internal void SetInferredDefinition(InferredObjectDefinition inferredDefinition, ITypeComparer typeComparer)
        {
            if (inferredDefinition.TypeDefInfo == null)
            {
                inferredDefinition.InitializeTypeDefInfo(typeComparer);
            }

            typeDef = new TermTypeDefinition(Expr, inferredDefinition, typeComparer);

            EffectiveTypeDefinition = typeDef.EffectiveTypeDefinition;
            DefinedTypes = typeDef.DefinedTypes;
        }

        private TermTypeDefinition BuildTypeDefinition(ITypeComparer typeComparer)
        {
            List<TermTypeDefinition> typeDefList = new List<TermTypeDefinition>();
            IObjectTypeList objDefList = typeComparer.GetObjectDefinitionList(Expr.NameID);

            // A missing or invalid list leaves the term without a definition and without the error
            // flag.
            if (objDefList != null && objDefList.IsValid)
            {
                // Any object definition that is not deprecated is better than a deprecated one
                IObjectDefinition objDef = objDefList.ConsistentObjectDefinitions(Expr).OrderBy(objDef => objDef.IsDeprecated).FirstOrDefault();
                if (objDef != null)
                {
                    // Variable or invalid definitions are passed over, so the term keeps no
                    // definition and stays a variable term.
                    if (objDef.IsValid && !objDef.IsVariable)
                    {
                        // Type info is built lazily the first time a definition is used.
                        if (objDef.TypeDefInfo == null)
                        {
                            objDef.InitializeTypeDefInfo(typeComparer);
                            IObjectTypeList newDefList = typeComparer.GetObjectDefinitionList(Expr.NameID);
                        }

                        typeDefList.Add(new TermTypeDefinition(Expr, objDef, typeComparer));

                    }
                }
                else
                {
                    HasObjectDefinitionError = true;
                }
            }

            if (typeDefList.Count > 0)
            {
                return ClosestStructure(typeDefList);
            }
            return null;
        }

        /// <summary>
        /// A list object wins outright. Otherwise the choice is the definition with the fewest
        /// parameters that still covers the expression's parameter count. For example, definitions
        /// with 2, 3 and 5 parameters and an expression with 3 parameters give the 3-parameter one,
        /// while an expression with 6 gives null.
        /// </summary>
        private TermTypeDefinition ClosestStructure(List<TermTypeDefinition> typeDefList)
        {
            if (typeDefList.Count == 1)
            {
                return typeDefList[0];
            }

            foreach (TermTypeDefinition nxtDef in typeDefList.Where(t => t.IsListObject))
            {
                return nxtDef;
            }

            // Find the structure for this map type. If not found or not the exact matching parameter then check for a map which has the same parameter length as the parameter list or more
            foreach (TermTypeDefinition nxtDef in typeDefList.OrderBy(t => t.ParameterCount))
            {
                if (nxtDef.ParameterCount >= Expr.ParameterCount)
                {
                    return nxtDef;
                }
            }

            return null;

        }

        public virtual IEnumerable<TermPair> BuildPairs(ITypeComparer typeComparer)
        {
            // Yields at most one pair, between this term's result type and the type the parent
            // expects at this position. For ParameterIndex 2, the parent needs at least two
            // defined types, and slot [1] is used.
            if (Parent != null && Parent.DefinedTypes.Count >= ParameterIndex)
            {
                DefinedType rhsType = Parent.DefinedTypes[ParameterIndex - 1];
                DefinedType lhsType = DefinedTypes.ResultType;
                // A parent slot of type Object accepts anything, so no pair is built for it.
                if (!rhsType.OriginalType.IsSameAs(Predefined.TypeObject))
                {
                    // Don't build pairs if we are comparing two predefine types
                    if (!(lhsType.Category == TypeCategory.ExplicitType && rhsType.Category == TypeCategory.ExplicitType))
                    {
                        yield return new TermPair(lhsType, rhsType);
                    }
                }
            }
        }
        /// <summary>
        /// Only valid for a root term, pairing its result type with a required type; a term with a
        /// parent throws SymException.
        /// </summary>
        public TermPair BuildPair(DefinedType requiredDefinedType)
        {
            if (Parent == null)
            {
                return new TermPair(DefinedTypes.ResultType, requiredDefinedType);
            }
            else
            {
                throw new SymException("Invalid parent");
            }
        }

        internal IObjectDefinition SelectObjectDefinition(MathInfo expr, MathInfo typeExpr, ITypeComparer typeComparer)
        {
            return typeDef.GetObjectDefinition();
        }

        internal MathInfo ToSym(ITypeComparer typeComparer)
        {
            // Builds Tree(variable, TypeSetting(...)), where the variable keeps the term's name
            // and expression type but drops its parameters.
            MathInfo variable = new MathInfo(Expr.NameID, null, null, Expr.ExpressionType, typeComparer);
            List<MathInfo> parameters = new List<MathInfo>
            {
                variable,
                typeDef.ToSym(typeComparer)
            };

            return new MathInfo(NamesCore.Tree, parameters, null, Predefined.TypeVoid, typeComparer);
        }

        public override string ToString()
        {
            return string.Format("TermTypeInfo - {0}, Definitions = {1}, Level = {2}", MathCommon.NameList.GetName(Expr.NameID), 1, Level);
        }
    }
}
