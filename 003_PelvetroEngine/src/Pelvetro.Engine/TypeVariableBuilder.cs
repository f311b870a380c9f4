
/*
 * Turns one type definition into fresh unique type variables and the constraint data for later
 * solving. Build first gives a unique variable to each type variable in the conditions and the
 * effective definition, choosing its kind from the conditions. It then sorts each condition into
 * EqualityList, Conditions, TermPairs or a default value. Finally it assigns variables to the
 * defined types and hands variableAssignments back to the definition. The assignments have to
 * exist before conditions are processed, because every condition handler looks variables up in
 * them. The provider is held across Build calls, so numbering continues from one definition to the
 * next.
 */
namespace Pelvetro.Engine;
#pragma warning disable CS1591
internal class TypeVariableBuilder
{	internal SymSettingList EqualityList;
	internal List<MathInfo> TermPairs;
	internal List<TypeCondition> Conditions;
	internal TypeVariableProvider VariableProvider;
	/// <summary>
	/// Maps each original variable of the current definition to its unique variable; Clear empties
	/// it at the start of every Build.
	/// </summary>
	protected SymSettingList variableAssignments = new SymSettingList(true);
	/// <summary>
	/// Keyed by unique variable. Clear does not reset this dictionary, so entries from earlier
	/// Build calls on the same builder remain.
	/// </summary>
	internal Dictionary<MathInfo, GenericType> GenericTypes = new Dictionary<MathInfo, GenericType>();
	
	internal TypeVariableBuilder(TypeVariableProvider variableProvider)
	{	VariableProvider = variableProvider;
	}
	
	internal void Build(TermTypeDefinition typeDefinition, bool isVariable, ITypeComparer typeComparer)
	{	Clear();
		BuildGenericTypes(typeDefinition, typeComparer);
		IEnumerable<MathInfo> typeConditions = BuildTypeDefinitionConditions(typeDefinition.TypeDefConditions);
		// Conditions with any other head or operand count are ignored.
		foreach (MathInfo typeCondition in typeConditions)
		{	if (typeCondition.NameID == NamesLogic.Equal && typeCondition.ParameterCount == 2)
				ProcessEqualityCondition(typeCondition, typeComparer);
			else if (typeCondition.NameID == NamesCore.In && typeCondition.ParameterCount == 2)
				ProcessInCondition(typeCondition, typeComparer);
			else if (typeCondition.NameID == NamesCore.Subtype && typeCondition.ParameterCount == 2)
				ProcessSubtypeCondition(typeCondition, typeComparer);
			else if (typeCondition.NameID == NamesCore.DefaultValue && typeCondition.ParameterCount == 2)
				ProcessDefaultValueCondition(typeCondition);
		}
		foreach (DefinedType definedType in typeDefinition.DefinedTypes.Types)
		{	BuildDefinedType(definedType, isVariable, typeComparer);
		}
		typeDefinition.SetTypeVariables(variableAssignments, typeComparer);
	}
	
	private void Clear()
	{	variableAssignments.Clear();
		EqualityList = null;
		TermPairs = null;
		Conditions = null;
	}

	/// <summary>
	/// A null condition gives nothing, a list gives its items, and anything else is yielded as a
	/// single condition.
	/// </summary>
	private static IEnumerable<MathInfo> BuildTypeDefinitionConditions(MathInfo typeDefConditions)
	{	if (typeDefConditions != null)
		{	if (typeDefConditions.NameID == NamesCode.List)
			{	foreach (MathInfo condition in typeDefConditions.Parameters)
				{	yield return condition;
				}
			}
			else
				yield return typeDefConditions;
		}
	}
	
	/// <summary>
	/// A type variable seen for the first time gets a new GenericType. A repeat reuses the earlier
	/// one and copies its category onto this definition if it is no longer a plain type variable,
	/// for example a generic type set by an in condition. Map type variables are mapped to
	/// themselves, and TryAdd leaves an existing entry in place. Children are visited with
	/// isVariable false, so only top-level types carry the caller's flag.
	/// </summary>
	private void BuildDefinedType(DefinedType defined, bool isVariable, ITypeComparer typeComparer)
	{	switch (defined.Category)
		{	case TypeCategory.TypeVariable:
				if (!variableAssignments.ContainsKey(defined.OriginalType))
				{	GenericType genericVariable = new GenericType(defined, VariableProvider, isVariable);
					variableAssignments.Add(genericVariable.OriginalType, genericVariable.UniqueType);
					GenericTypes.Add(genericVariable.UniqueType, genericVariable);
				}
				else
				{	MathInfo genericVarentTypeExpr = variableAssignments[defined.OriginalType];
					GenericType genericVariable = GenericTypes[genericVarentTypeExpr];
					if (genericVariable.Category != TypeCategory.TypeVariable)
						defined.SetCategory(genericVariable.Category);
				}
				break;
			case TypeCategory.MapType:
			{	if (TypeFunctions.IsMapTypeVariable(defined.OriginalType))
				{	if (!variableAssignments.ContainsKey(defined.OriginalType))
					{	GenericType genericVariable = new GenericType(defined.OriginalType, TypeCategory.Map, defined.OriginalType, typeComparer, null);
						variableAssignments.Add(genericVariable.OriginalType, genericVariable.UniqueType);
						GenericTypes.TryAdd(genericVariable.UniqueType, genericVariable);
					}
				}
				break;
			}
		}
		if (defined.ChildDefinedTypes != null)
		{	foreach (DefinedType childDefinedType in defined.ChildDefinedTypes.Types)
			{	BuildDefinedType(childDefinedType, false, typeComparer);
			}
		}
	}
	
	/// <summary>
	/// Condition variables come first, so their kind (result, generic or plain) is fixed by the
	/// conditions. Variables that appear only in the effective definition are then added as plain
	/// type variables.
	/// </summary>
	private void BuildGenericTypes(TermTypeDefinition typeDefinition, ITypeComparer typeComparer)
	{	if (typeDefinition.TypeDefConditions != null)
		{	IEnumerable<MathInfo> definingVariables = TypeFunctions.GetTypeVariables(typeDefinition.TypeDefConditions);
			foreach (MathInfo variable in definingVariables)
			{	if (!variableAssignments.ContainsKey(variable))
				{	TypeCategory category = GetCategory(variable, typeDefinition.TypeDefConditions);
					BuildGenericType(variable, category, typeComparer);
				}
			}
		}
		IEnumerable<MathInfo> variables = TypeFunctions.GetTypeVariables(typeDefinition.EffectiveTypeDefinition);
		foreach (MathInfo v in variables)
		{	if (!variableAssignments.ContainsKey(v))
			{	BuildGenericType(v, TypeCategory.TypeVariable, typeComparer);
			}
		}
	}
	
	private void BuildGenericType(MathInfo variable, TypeCategory category, ITypeComparer typeComparer)
	{	MathInfo uniqueType = GetUniqueType(category);
		GenericType genericType = new GenericType(variable, category, uniqueType, typeComparer, null);
		variableAssignments.Add(genericType.OriginalType, genericType.UniqueType);
		GenericTypes.Add(genericType.UniqueType, genericType);
	}
	
	/// <summary>
	/// GetCategory only returns the three handled categories, so the throw is not reached through
	/// BuildGenericTypes.
	/// </summary>
	private MathInfo GetUniqueType(TypeCategory category)
	{	return category switch
		{	TypeCategory.TypeVariable => VariableProvider.NextTypeVariable(),
			TypeCategory.ResultType => VariableProvider.NextResultTypeVariable(),
			TypeCategory.GenericType => VariableProvider.NextGenericTypeVariable(),
			_ => throw new ArgumentOutOfRangeException(nameof(category))
		};
	}
	
	/// <summary>
	/// The first condition that names the variable on its left decides the kind. T = X makes it a
	/// plain type variable, T in X makes it a generic type, and ResultType(T) on the left of either
	/// makes it a result type. A variable named in no condition stays a plain type variable.
	/// </summary>
	private TypeCategory GetCategory(MathInfo variable, MathInfo typeDefConditions)
	{	IEnumerable<MathInfo> definedTypes = BuildTypeDefinitionConditions(typeDefConditions);
		foreach (MathInfo typeDefCondition in definedTypes)
		{	if (typeDefCondition.NameID == NamesLogic.Equal && typeDefCondition.ParameterCount == 2)
			{	MathInfo leftType = typeDefCondition.Parameter(1);
				if (leftType.NameID == NamesCore.ResultType && leftType.ParameterCount == 1)
				{	if (leftType.Parameter(1).IsSameAs(variable))
						return TypeCategory.ResultType;
				}
				else if (leftType.IsSameAs(variable))
					return TypeCategory.TypeVariable;
			}
			else if (typeDefCondition.NameID == NamesCore.In && typeDefCondition.ParameterCount == 2)
			{	MathInfo leftType = typeDefCondition.Parameter(1);
				if (leftType.NameID == NamesCore.ResultType && leftType.ParameterCount == 1)
				{	if (leftType.Parameter(1).IsSameAs(variable))
						return TypeCategory.ResultType;
				}
				else if (leftType.IsSameAs(variable))
					return TypeCategory.GenericType;
			}
		}
		return TypeCategory.TypeVariable;
	}
	
	/// <summary>
	/// With a variable on the left, the whole condition is rewritten with the unique variables and,
	/// if it is still a two-operand equality, recorded as a binding. With ResultType(T) on the
	/// left, the right side is expanded into instances and stored as a TypeCondition on ResultType
	/// of T's unique variable. An unassigned T adds nothing.
	/// </summary>
	private void ProcessEqualityCondition(MathInfo condition, ITypeComparer typeComparer)
	{	MathInfo lhs = condition.Parameter(1);
		if (lhs.IsVariable)
		{	MathInfo cond = variableAssignments.MakeSubstitutions(condition, true, typeComparer);
			if (cond.NameID == NamesLogic.Equal && cond.ParameterCount == 2)
			{	MathInfo lhsVariable = cond.Parameter(1);
				MathInfo rhsExpr = cond.Parameter(2);
				AddEquality(lhsVariable, rhsExpr);
			}
		}
		else if (lhs.NameID == NamesCore.ResultType && lhs.ParameterCount == 1)
		{	MathInfo lhsParam = lhs.Parameter(1);
			if (variableAssignments.ContainsKey(lhsParam))
			{	MathInfo originalVariableType = variableAssignments[lhsParam];
				GenericType genericVariable = GenericTypes[originalVariableType];
				MathInfo rhs = ProcessConditionRHS(condition);
				IEnumerable<MathInfo> instanceList = BuildInstances(rhs, typeComparer);
				MathInfo lhsVariable = lhs.ReplaceMatching(lhsParam, genericVariable.UniqueType);
				if (instanceList != null)
				{	Conditions ??= new List<TypeCondition>();
					Conditions.Add(new TypeCondition(lhsVariable, instanceList));
				}
			}
		}
	}
	
	private void AddEquality(MathInfo lhsVariable, MathInfo rhsExpr)
	{	EqualityList ??= new SymSettingList(true);
		EqualityList.Add(lhsVariable, rhsExpr);
	}
	
	/// <summary>
	/// Handles T in X and ResultType(T) in X; a left side naming an unassigned variable adds
	/// nothing. With T assigned to a generic variable, T in X records that variable against the
	/// instances of X.
	/// </summary>
	private void ProcessInCondition(MathInfo condition, ITypeComparer typeComparer)
	{	IEnumerable<MathInfo> instanceList = null;
		MathInfo variableType = null;
		MathInfo rhs = ProcessConditionRHS(condition);
		MathInfo lhs = condition.Parameter(1);
		if (lhs.IsVariable && variableAssignments.ContainsKey(lhs))
		{	variableType = variableAssignments[lhs];
			instanceList = BuildInstances(rhs, typeComparer);
		}
		else if (lhs.NameID == NamesCore.ResultType && lhs.ParameterCount == 1)
		{	MathInfo lhsParam = lhs.Parameter(1);
			if (variableAssignments.ContainsKey(lhsParam))
			{	MathInfo originalVariableType = variableAssignments[lhsParam];
				instanceList = BuildInstances(rhs, typeComparer);
				variableType = lhs.ReplaceMatching(lhsParam, originalVariableType);
			}
		}
		if (instanceList != null)
		{	Conditions ??= new List<TypeCondition>();
			Conditions.Add(new TypeCondition(variableType, instanceList));
		}
	}
	
	private MathInfo ProcessConditionRHS(MathInfo condition)
	{	MathInfo rhs = condition.Parameter(2);
		return rhs;
	}
	
	/// <summary>
	/// A list on the right is used item by item, and any other expression is expanded by the type
	/// comparer. The result is a deferred query, so ReplaceInstanceVariables runs, and registers
	/// any new GenericType, each time the sequence is enumerated.
	/// </summary>
	protected IEnumerable<MathInfo> BuildInstances(MathInfo rhs, ITypeComparer typeComparer)
	{	if (rhs.NameID == NamesCode.List)
		{	return from p in rhs.Parameters
					 select ReplaceInstanceVariables(p, typeComparer);
		}
		IEnumerable<MathInfo> instanceList = typeComparer.GetTypeInstances(rhs);
		return from p in instanceList 
					 select ReplaceInstanceVariables(p, typeComparer);
	}

	/// <summary>
	/// Assigned variables are swapped for their unique variable. The others get a new GenericType,
	/// which is registered in GenericTypes but not in variableAssignments.
	/// </summary>
	private MathInfo ReplaceInstanceVariables(MathInfo expr, ITypeComparer typeComparer)
	{	MathInfo exprCopy = expr;
		IEnumerable<MathInfo> vars = TypeFunctions.GetVariables(expr).Distinct();
		foreach (MathInfo p in vars)
		{	MathInfo v;
			if (!variableAssignments.ContainsKey(p))
			{	GenericType genericVariable = new GenericType(p, VariableProvider, typeComparer);
				GenericTypes.Add(genericVariable.UniqueType, genericVariable);
				v = genericVariable.UniqueType;
			}
			else
				v = variableAssignments[p];
			exprCopy = exprCopy.ReplaceMatching(p, v);
		}
		return exprCopy;
	}
	
	/// <summary>
	/// Subtype conditions are only rewritten with the unique variables and queued in TermPairs.
	/// </summary>
	private void ProcessSubtypeCondition(MathInfo condition, ITypeComparer typeComparer)
	{	MathInfo cond = variableAssignments.MakeSubstitutions(condition, true, typeComparer);
		TermPairs ??= new List<MathInfo>();
		TermPairs.Add(cond);
	}
	
	/// <summary>
	/// Only a left side that has an assignment takes effect; the right side becomes that
	/// GenericType's default value.
	/// </summary>
	private void ProcessDefaultValueCondition(MathInfo condition)
	{	MathInfo lhs = condition.Parameter(1);
		if (variableAssignments.ContainsKey(lhs))
		{	MathInfo originalVariableType = variableAssignments[lhs];
			GenericType recognizedVariable = GenericTypes[originalVariableType];
			recognizedVariable.DefaultValue = condition.Parameter(2);
		}
	}
}
#pragma warning restore CS1591
