/*
 * Resolves each defined type's unique type variable to a concrete type expression and keeps two
 * tables of the results. TypeSettingsAll holds every expression resolved along the way, and
 * TypeSettings holds only the defined types themselves or their variables. The constructor fills
 * both tables, recursing through the bindings in the shared TypeData and through unions,
 * intersections, location types and parameterised types, and it memoizes each result in
 * TypeSettingsAll. FinalizeTypeErrors runs after construction: it replaces settings that still
 * contain an error type or an intersection and carries the replacement through both tables.
 */
using System.Runtime.CompilerServices;

namespace Pelvetro.Engine;
#pragma warning disable CS1591
internal class TypeSolutionSettings
{	private readonly TypeData data;
	internal SymSettingList TypeSettings;
	internal SymSettingList TypeSettingsAll;
	
	internal TypeSolutionSettings(TypeData data, IEnumerable<TermTypeInfo> definedTypes, ITypeComparer typeComparer)
	{	this.data = data;
		TypeSettingsAll = new SymSettingList(true);
		// This set is passed down through every BuildTypeExpr call and is cleared before each
		// defined type, so each top-level resolution starts empty.
		HashSet<int> cycleDetector = new HashSet<int>();
		foreach (TermTypeInfo relType in definedTypes)
		{	foreach (DefinedType definedType in relType.DefinedTypes.Types)
			{	cycleDetector.Clear();
				// Results are memoized in TypeSettingsAll, so a type shared between definitions is
				// resolved once and reused later.
				BuildTypeExpr(definedType.UniqueType, TypeSettingsAll, cycleDetector, typeComparer);
			}
		}
		// The second pass copies out only the settings that belong to defined types, adding each
		// key once.
		SymSettingList usedList = new SymSettingList(true);
		foreach (TermTypeInfo relType in definedTypes)
		{	foreach (DefinedType definedType in relType.DefinedTypes.Types)
			{	MathInfo definedTypeExpr = definedType.UniqueType;
				if (TypeSettingsAll.ContainsKey(definedTypeExpr))
					{	if (!usedList.ContainsKey(definedTypeExpr))
						{	usedList.Add(definedTypeExpr, TypeSettingsAll[definedTypeExpr]);
						}
					}
					else
					{	IEnumerable<MathInfo> definedVariables = TypeFunctions.GetTypeVariables(definedTypeExpr);
						foreach (MathInfo v in definedVariables)
						{	if (!usedList.ContainsKey(v))
							{	usedList.Add(v, TypeSettingsAll[v]);
							}
						}
					}
			}
		}
		RemoveDuplicateTypes(usedList);
		TypeSettings = usedList;
	}
	
	/// <summary>
	/// Collapses list-valued settings that repeat an option: a list of A, B, A is rebuilt with the
	/// distinct parameters A and B. Keys are copied with ToList because entries are reassigned
	/// during the loop.
	/// </summary>
	private void RemoveDuplicateTypes(SymSettingList usedList)
	{	foreach (MathInfo v in usedList.Keys.ToList())
		{	MathInfo typeValue = usedList[v];
			if (typeValue.NameID == NamesCode.List)
			{	HashSet<MathInfo> params2 = new HashSet<MathInfo>(typeValue.Parameters);
				if (params2.Count < typeValue.ParameterCount)
					usedList[v] = typeValue.ReplaceParameterAndType(params2, typeValue.ExpressionType, null);
			}
		}
	}
	
	/// <summary>
	/// Returns the memoized value if there is one. Otherwise the rules apply in this order: a
	/// binding in TypeData, then the location, union and intersection rules, then a rebuild of any
	/// other parameterised expression. If none of them gives a value, a type variable falls back to
	/// the object type and any other expression stands for itself. The result is stored before it
	/// is returned.
	/// </summary>
	private MathInfo BuildTypeExpr(MathInfo typeExpr, SymSettingList listSolution, HashSet<int> cycleDetector, ITypeComparer typeComparer)
	{	if (listSolution.ContainsKey(typeExpr))
		{	return listSolution[typeExpr];
		}
		MathInfo typeValue = null;
		if (data.TypeVariableSettings.ContainsKey(typeExpr))
		{	MathInfo typeVariableValue = data.TypeVariableSettings[typeExpr];
			// List bindings are put into canonical order, so equal option sets compare alike.
			if (typeVariableValue.NameID == NamesCode.List)
				typeVariableValue = typeVariableValue.ReplaceParameterAndType(TypeFunctions.OrderedTypes(typeVariableValue.Parameters), typeVariableValue.ExpressionType, null);
			typeValue = typeVariableValue;
		}
		else if (typeExpr.NameID == NamesCore.TypeLocation && typeExpr.ParameterCount == 2)
		{	typeValue = BuildTypeExprFromLocation(typeExpr, listSolution, cycleDetector, typeComparer);
		}
		else if (typeExpr.NameID == NamesCore.TypeUnion && typeExpr.ParameterCount == 2)
		{	MathInfo leftTypeExpr = BuildTypeExpr(typeExpr.Parameter(1), listSolution, cycleDetector, typeComparer);
			MathInfo rightTypeExpr = BuildTypeExpr(typeExpr.Parameter(2), listSolution, cycleDetector, typeComparer);
			typeValue = TypeFunctions.ListTypeUnion(leftTypeExpr, rightTypeExpr, typeComparer);
		}
		else if (typeExpr.NameID == NamesCore.TypeIntersection && typeExpr.ParameterCount == 2)
		{	MathInfo leftTypeExpr = BuildTypeExpr(typeExpr.Parameter(1), listSolution, cycleDetector, typeComparer);
			MathInfo rightTypeExpr = BuildTypeExpr(typeExpr.Parameter(2), listSolution, cycleDetector, typeComparer);
			typeValue = TypeFunctions.ListTypeIntersection(leftTypeExpr, rightTypeExpr, typeComparer);
			// An intersection that comes out as the null type is replaced. An operand that is
			// itself null is preferred; otherwise the left operand is used, then the right, and
			// the object type if both are missing.
			if (typeValue != null && typeValue.NameID == NamesTypes.Null)
			{	if (leftTypeExpr != null && leftTypeExpr.NameID == NamesTypes.Null)
					typeValue = leftTypeExpr;
				else if (rightTypeExpr != null && rightTypeExpr.NameID == NamesTypes.Null)
					typeValue = rightTypeExpr;
				else if (leftTypeExpr != null)
					typeValue = leftTypeExpr;
				else if (rightTypeExpr != null)
					typeValue = rightTypeExpr;
				else
					typeValue = Predefined.TypeObject;
			}
		}
		else if (typeExpr.ParameterCount > 0)
		{	IEnumerable<MathInfo> parameterList = BuildTypeExprFromParam(typeExpr, listSolution, cycleDetector, typeComparer);
			typeValue = typeExpr.ReplaceParameterAndType(parameterList, typeExpr.ExpressionType, null);
		}
		if (typeValue == null)
		{	if (typeExpr.IsTypeVariable)
				typeValue = Predefined.TypeObject;
			else
				typeValue = typeExpr;
		}
		if (!listSolution.ContainsKey(typeExpr))
			listSolution.Add(typeExpr, typeValue);
		return typeValue;
	}

	/// <summary>
	/// Only parameters that contain type or map type variables are resolved; closed parameters pass
	/// through unchanged.
	/// </summary>
	private IEnumerable<MathInfo> BuildTypeExprFromParam(MathInfo typeExpr, SymSettingList listSolution, HashSet<int> cycleDetector, ITypeComparer typeComparer)
	{	foreach (MathInfo parameter in typeExpr.Parameters)
		{	if (parameter.ContainsTypeVariables || parameter.ContainsMapTypeVariables)
			{	yield return BuildTypeExpr(parameter, listSolution, cycleDetector, typeComparer);
			}
			else
				yield return parameter;
		}
	}
	
	/// <summary>
	/// Resolves only the first operand and keeps the location operand as written. When the operand
	/// resolves to a list of alternatives, the location is applied to each alternative and
	/// evaluated, and the results are merged into one list.
	/// </summary>
	private MathInfo BuildTypeExprFromLocation(MathInfo typeExpr, SymSettingList listSolution, HashSet<int> cycleDetector, ITypeComparer typeComparer)
	{	MathInfo varTypeExpr = BuildTypeExpr(typeExpr.Parameter(1), listSolution, cycleDetector, typeComparer);
		MathInfo locationTypeExpr = typeExpr.Parameter(2);
		MathInfo updatedTypeExpr;
		if (varTypeExpr.NameID == NamesCode.List)
		{	IEnumerable<MathInfo> newOptions = from p in varTypeExpr.Parameters
				select typeExpr.ReplaceParameterAndType(MathCommon.GetParameters(p, locationTypeExpr, null, null, null), typeExpr.ExpressionType, null) into p2 
				select p2.EvaluateLocations();
			updatedTypeExpr = BuildListExpr(newOptions, typeComparer); 
		}
		else
		{	MathInfo newTypeExpr = typeExpr.ReplaceParameterAndType(MathCommon.GetParameters(varTypeExpr, locationTypeExpr, null, null, null), typeExpr.ExpressionType, null);
			updatedTypeExpr = newTypeExpr.EvaluateLocations();
		}
		return updatedTypeExpr;
	}

	/// <summary>
	/// Flattens nested lists, removes duplicates through the hash set and wraps the rest in an
	/// ordered list typed as a type. For example, options List(A, B), A and C give a list of A, B
	/// and C. A single option still gives a one-element list.
	/// </summary>
	private static MathInfo BuildListExpr(IEnumerable<MathInfo> options, ITypeComparer typeComparer)
	{	HashSet<MathInfo> typeOptions = new HashSet<MathInfo>();
		foreach (MathInfo option in options)
		{	ParseOption(option, typeOptions);
		}
		return new MathInfo(NamesCode.List, TypeFunctions.OrderedTypes(typeOptions), null, Predefined.TypeType, typeComparer);
	}
	
	private static void ParseOption(MathInfo option, HashSet<MathInfo> typeOptions)
	{	if (option.NameID == NamesCode.List)
		{	foreach (MathInfo p in option)
			{	ParseOption(p, typeOptions);
			}
		}
		else
			typeOptions.Add(option);
	}
	
	/// <summary>
	/// Replaces each setting that still contains the error type or an intersection with the type
	/// FindTypeForError derives from TypeSettingsAll and the original pairs. Both tables receive
	/// the new value, and MakeSettingReplacements carries it into the other settings that mention
	/// v. Keys are snapshotted because TypeSettings changes during the loop.
	/// </summary>
	internal void FinalizeTypeErrors(TermPairs originalPairsList, ITypeComparer typeComparer)
	{	foreach (MathInfo v in TypeSettings.Keys.ToList())
		{	MathInfo typeValue = TypeSettings[v];
			if (typeValue.Contains(Predefined.TypeError.NameID) || typeValue.Contains(NamesCore.TypeIntersection))
			{	MathInfo errorValue = TypeFunctions.FindTypeForError(v, TypeSettingsAll, originalPairsList, typeComparer);
				TypeSettings[v] = errorValue;
				TypeSettings.MakeSettingReplacements(v, errorValue, typeComparer);
				TypeSettingsAll[v] = errorValue;
				TypeSettingsAll.MakeSettingReplacements(v, errorValue, typeComparer);
			}
		}
	}
}
#pragma warning restore CS1591
