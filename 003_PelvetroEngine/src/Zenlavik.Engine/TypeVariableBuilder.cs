/*
 * Replaces the type variables of a TermTypeDefinition with unique variables and gathers the
 * constraints its conditions impose. Build clears the previous results, then assigns a unique
 * variable to each type variable: those in the conditions first, then those in the effective
 * definition. It records each as original-to-unique in variableAssignments and as
 * unique-to-GenericType in GenericTypes. Next it turns the conditions into EqualityList,
 * Conditions, TermPairs and default values, then walks the defined types, and finally passes the
 * assignments to SetTypeVariables. Clear does not reset GenericTypes, so entries accumulate across
 * Build calls.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Pelvetro;

namespace Zenlavik.Engine
{
    internal class TypeVariableBuilder
    {
        /// <summary>
        /// Maps each original variable to its unique variable for the current Build. The condition
        /// handlers substitute through it.
        /// </summary>
        protected SymSettingList variableAssignments = new SymSettingList(true);
        internal Dictionary<MathInfo, GenericType> GenericTypes = new Dictionary<MathInfo, GenericType>();
        internal SymSettingList EqualityList;
        internal List<MathInfo> TermPairs;
        internal List<TypeCondition> Conditions;
        internal TypeVariableProvider VariableProvider;
        internal TypeVariableBuilder(TypeVariableProvider variableProvider)
        {
            VariableProvider = variableProvider;
        }
        /// <summary>
        /// The order matters: the condition handlers look variables up in variableAssignments, so
        /// BuildGenericTypes must fill it first.
        /// </summary>
        internal void Build(TermTypeDefinition typeDefinition, bool isVariable, ITypeComparer typeComparer)
        {
            Clear();
            BuildGenericTypes(typeDefinition, typeComparer);
            foreach (MathInfo conditionExpr in BuildTypeDefinitionConditions(typeDefinition.TypeDefConditions))
            {
                // Only Equal, In, Subtype and DefaultValue conditions with exactly two parameters
                // are handled; all other conditions are ignored.
                if ((conditionExpr.NameID == NamesLogic.Equal) && (conditionExpr.ParameterCount == 2))
                {
                    ProcessEqualityCondition(conditionExpr, typeComparer);
                }
                else if ((conditionExpr.NameID == NamesCore.In) && (conditionExpr.ParameterCount == 2))
                {
                    ProcessInCondition(conditionExpr, typeComparer);
                }
                else if ((conditionExpr.NameID == NamesCore.Subtype) && (conditionExpr.ParameterCount == 2))
                {
                    ProcessSubtypeCondition(conditionExpr, typeComparer);
                }
                else if ((conditionExpr.NameID == NamesCore.DefaultValue) && (conditionExpr.ParameterCount == 2))
                {
                    ProcessDefaultValueCondition(conditionExpr);
                }
            }
            foreach (DefinedType defType in typeDefinition.DefinedTypes.Types)
            {
                BuildDefinedType(defType, isVariable, typeComparer);
            }
            typeDefinition.SetTypeVariables(variableAssignments, typeComparer);
        }
        private void Clear()
        {
            variableAssignments.Clear();
            EqualityList = null;
            TermPairs = null;
            Conditions = null;
        }
        /// <summary>
        /// Yields nothing for null, each item of a List, or the single condition itself.
        /// </summary>
        private static IEnumerable<MathInfo> BuildTypeDefinitionConditions(MathInfo typeDefConditions)
        {
            if (typeDefConditions != null)
            {
                // The list of conditions may be embedded in a "list" structure
                if (typeDefConditions.NameID == NamesCode.List)
                {
                    foreach (MathInfo conditionExpr in typeDefConditions.Parameters)
                    {
                        yield return conditionExpr;
                    }
                }
                else
                {
                    yield return typeDefConditions;
                }
            }
        }
        /// <summary>
        /// A TypeVariable seen for the first time gets a GenericType, with isVariable choosing its
        /// kind. A repeated one takes the category of its existing GenericType unless that category
        /// is plain TypeVariable. A MapType adds an entry only when it is an unassigned map type
        /// variable.
        /// </summary>
        private void BuildDefinedType(DefinedType defined, bool isVariable, ITypeComparer typeComparer)
        {
            switch (defined.Category)
            {
                case TypeCategory.TypeVariable:
                    if (!variableAssignments.ContainsKey(defined.OriginalType))
                    {
                        GenericType genericType = new GenericType(defined, VariableProvider, isVariable);
                        variableAssignments.Add(genericType.OriginalType, genericType.UniqueType);
                        GenericTypes.Add(genericType.UniqueType, genericType);
                    }
                    else
                    {
                        // Check if this occurrence also had a type definition
                        MathInfo uniqueType = variableAssignments[defined.OriginalType];
                        GenericType genericType = GenericTypes[uniqueType];
                        if (genericType.Category != TypeCategory.TypeVariable)
                        {
                            defined.SetCategory(genericType.Category);
                        }
                    }
                    break;
                case TypeCategory.MapType:
                    if (TypeFunctions.IsMapTypeVariable(defined.OriginalType) && !variableAssignments.ContainsKey(defined.OriginalType))
                    {
                        // Passes the Map category, so the GenericType builds its unique variable
                        // from the map's name and parameter count.
                        GenericType genericType = new GenericType(defined.OriginalType, TypeCategory.Map, defined.OriginalType, typeComparer);
                        variableAssignments.Add(genericType.OriginalType, genericType.UniqueType);
                        // TryAdd, unlike Add elsewhere, leaves an existing entry under the same
                        // unique variable in place instead of throwing.
                        GenericTypes.TryAdd(genericType.UniqueType, genericType);
                    }
                    break;
                default:
                    break;
            }
            if (defined.ChildDefinedTypes != null)
            {
                foreach (DefinedType defType in defined.ChildDefinedTypes.Types)
                {
                    // Child defined types are always built with isVariable false, whatever the
                    // parent was given.
                    BuildDefinedType(defType, false, typeComparer);
                }
            }
        }
        /// <summary>
        /// Condition variables are assigned first so the category GetCategory finds (ResultType or
        /// GenericType) takes effect. Variables that appear only in the effective definition become
        /// plain TypeVariable.
        /// </summary>
        private void BuildGenericTypes(TermTypeDefinition typeDefinition, ITypeComparer typeComparer)
        {
            if (typeDefinition.TypeDefConditions != null)
            {
                foreach (MathInfo variable in TypeFunctions.GetTypeVariables(typeDefinition.TypeDefConditions))
                {
                    if (!variableAssignments.ContainsKey(variable))
                    {
                        TypeCategory category = GetCategory(variable, typeDefinition.TypeDefConditions);
                        BuildGenericType(variable, category, typeComparer);
                    }
                }
            }
            foreach (MathInfo variable in TypeFunctions.GetTypeVariables(typeDefinition.EffectiveTypeDefinition))
            {
                if (!variableAssignments.ContainsKey(variable))
                {
                    BuildGenericType(variable, TypeCategory.TypeVariable, typeComparer);
                }
            }
        }
        private void BuildGenericType(MathInfo variable, TypeCategory category, ITypeComparer typeComparer)
        {
            MathInfo newUniqeType = GetUniqueType(category);
            GenericType genericType = new GenericType(variable, category, newUniqeType, typeComparer);
            variableAssignments.Add(genericType.OriginalType, genericType.UniqueType);
            GenericTypes.Add(genericType.UniqueType, genericType);
        }
        private MathInfo GetUniqueType(TypeCategory category)
        {
            switch (category)
            {
                case TypeCategory.TypeVariable:
                    return VariableProvider.NextTypeVariable();
                case TypeCategory.ResultType:
                    return VariableProvider.NextResultTypeVariable();
                case TypeCategory.GenericType:
                    return VariableProvider.NextGenericTypeVariable();
                case TypeCategory.Map:
                case TypeCategory.MapType:
                default:
                    // GetCategory and BuildGenericTypes only produce TypeVariable, ResultType or
                    // GenericType, so these throwing cases are not reached from this class.
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// The first condition that mentions the variable decides. Example: for variable T, the
        /// condition resultType(T) = X gives ResultType, T = X gives TypeVariable, and T in S gives
        /// GenericType. With no match the result is TypeVariable.
        /// </summary>
        private TypeCategory GetCategory(MathInfo variable, MathInfo typeDefConditions)
        {
            foreach (MathInfo conditionExpr in BuildTypeDefinitionConditions(typeDefConditions))
            {
                if ((conditionExpr.NameID == NamesLogic.Equal) && (conditionExpr.ParameterCount == 2))
                {
                    MathInfo parameter = conditionExpr.Parameter(1);
                    if ((parameter.NameID == NamesCore.ResultType) && (parameter.ParameterCount == 1))
                    {
                        parameter = parameter.Parameter(1);
                        if (parameter.IsSameAs(variable))
                        {
                            return TypeCategory.ResultType;
                        }
                    }
                    else if (parameter.IsSameAs(variable))
                    {
                        return TypeCategory.TypeVariable;
                    }
                }
                else if ((conditionExpr.NameID == NamesCore.In) && (conditionExpr.ParameterCount == 2))
                {
                    MathInfo parameter = conditionExpr.Parameter(1);
                    if ((parameter.NameID == NamesCore.ResultType) && (parameter.ParameterCount == 1))
                    {
                        if (parameter.Parameter(1).IsSameAs(variable))
                        {
                            return TypeCategory.ResultType;
                        }
                    }
                    else if (parameter.IsSameAs(variable))
                    {
                        return TypeCategory.GenericType;
                    }
                }
            }
            return TypeCategory.TypeVariable;
        }
        /// <summary>
        /// With a variable on the left, the whole condition is substituted and recorded as an
        /// equality. With resultType(V) on the left and V already assigned, the right side's
        /// instances become a TypeCondition on resultType of V's unique variable.
        /// </summary>
        private void ProcessEqualityCondition(MathInfo condition, ITypeComparer typeComparer)
        {
            MathInfo lhs = condition.Parameter(1);
            if (lhs.IsVariable)
            {
                MathInfo substituteCondition = variableAssignments.MakeSubstitutions(condition, true, typeComparer);
                if ((substituteCondition.NameID == NamesLogic.Equal) && (substituteCondition.ParameterCount == 2))
                {
                    MathInfo leftArg = substituteCondition.Parameter(1);
                    MathInfo rightArg = substituteCondition.Parameter(2);
                    AddEquality(leftArg, rightArg);
                }
            }
            else if ((lhs.NameID == NamesCore.ResultType) && (lhs.ParameterCount == 1))
            {
                MathInfo innerType = lhs.Parameter(1);
                if (variableAssignments.ContainsKey(innerType))
                {
                    MathInfo uniqueName = variableAssignments[innerType];
                    GenericType genericType = GenericTypes[uniqueName];
                    MathInfo rhs = ProcessConditionRHS(condition);
                    IEnumerable<MathInfo> values = BuildInstances(rhs, typeComparer);
                    // Replaces V inside resultType(V) with its unique variable, so the condition
                    // refers to the renamed type.
                    MathInfo conditionVariable = lhs.ReplaceMatching(innerType, genericType.UniqueType);
                    if (values != null)
                    {
                        if (Conditions == null)
                        {
                            Conditions = new List<TypeCondition>();
                        }
                        Conditions.Add(new TypeCondition(conditionVariable, values));
                    }
                }
            }
        }
        private void AddEquality(MathInfo lhsVariable, MathInfo rhsExpr)
        {
            if (EqualityList == null)
            {
                EqualityList = new SymSettingList(true);
            }
            EqualityList.Add(lhsVariable, rhsExpr);
        }
        /// <summary>
        /// A known variable on the left constrains its unique variable. resultType(V) with a known
        /// V constrains resultType of V's unique variable. Any other left side adds nothing.
        /// </summary>
        private void ProcessInCondition(MathInfo condition, ITypeComparer typeComparer)
        {
            IEnumerable<MathInfo> rhsInstances = null;
            MathInfo type = null;
            MathInfo rhs = ProcessConditionRHS(condition);
            MathInfo lhs = condition.Parameter(1);
            if (lhs.IsVariable && variableAssignments.ContainsKey(lhs))
            {
                type = variableAssignments[lhs];
                rhsInstances = BuildInstances(rhs, typeComparer);
            }
            else if ((lhs.NameID == NamesCore.ResultType) && (lhs.ParameterCount == 1))
            {
                MathInfo variable = lhs.Parameter(1);
                if (variableAssignments.ContainsKey(variable))
                {
                    MathInfo uniqueName = variableAssignments[variable];
                    rhsInstances = BuildInstances(rhs, typeComparer);
                    type = lhs.ReplaceMatching(variable, uniqueName);
                }
            }
            if (rhsInstances != null)
            {
                if (Conditions == null)
                {
                    Conditions = new List<TypeCondition>();
                }
                Conditions.Add(new TypeCondition(type, rhsInstances));
            }
        }
        private MathInfo ProcessConditionRHS(MathInfo condition)
        {
            MathInfo rhs = condition.Parameter(2);
            return rhs;
        }
        /// <summary>
        /// A non-List right side is expanded through the comparer's GetTypeInstances, and a List
        /// uses its own items. Select is deferred, so variables are replaced, and GenericTypes
        /// grows, only when the result is enumerated.
        /// </summary>
        protected IEnumerable<MathInfo> BuildInstances(MathInfo rhs, ITypeComparer typeComparer)
        {
            if (rhs.NameID != NamesCode.List)
            {
                // Creates a substitution for rhs, replacing any type variables with the unique values created
                return typeComparer.GetTypeInstances(rhs).Select(p => ReplaceInstanceVariables(p, typeComparer));
            }
            // Creates an array of substitutions for rhs, replacing any type variables with the unique values created
            return rhs.Parameters.Select(p => ReplaceInstanceVariables(p, typeComparer));
        }
        /// <summary>
        /// Distinct replaces each variable once per expression. An unassigned variable gets a new
        /// GenericType but is not added to variableAssignments, so each enumeration, and each other
        /// expression containing it, creates another unique variable for it.
        /// </summary>
        private MathInfo ReplaceInstanceVariables(MathInfo expr, ITypeComparer typeComparer)
        {
            MathInfo replacedExpr = expr;
            foreach (MathInfo variable in TypeFunctions.GetVariables(expr).Distinct())
            {
                MathInfo uniqueName;
                if (!variableAssignments.ContainsKey(variable))
                {
                    GenericType genericType = new GenericType(variable, VariableProvider, typeComparer);
                    GenericTypes.Add(genericType.UniqueType, genericType);
                    uniqueName = genericType.UniqueType;
                }
                else
                {
                    uniqueName = variableAssignments[variable];
                }
                replacedExpr = replacedExpr.ReplaceMatching(variable, uniqueName);
            }
            return replacedExpr;
        }
        /// <summary>
        /// Subtype conditions are stored after substitution, as whole expressions, for later use as
        /// term pairs.
        /// </summary>
        private void ProcessSubtypeCondition(MathInfo condition, ITypeComparer typeComparer)
        {
            MathInfo substituteCondition = variableAssignments.MakeSubstitutions(condition, true, typeComparer);
            if (TermPairs == null)
            {
                TermPairs = new List<MathInfo>();
            }
            TermPairs.Add(substituteCondition);
        }
        /// <summary>
        /// Sets the default only for variables already assigned; conditions on unknown variables
        /// are ignored.
        /// </summary>
        private void ProcessDefaultValueCondition(MathInfo condition)
        {
            MathInfo typeVariable = condition.Parameter(1);
            if (variableAssignments.ContainsKey(typeVariable))
            {
                MathInfo uniqueType = variableAssignments[typeVariable];
                GenericTypes[uniqueType].DefaultValue = condition.Parameter(2);
            }
        }
    }
}
