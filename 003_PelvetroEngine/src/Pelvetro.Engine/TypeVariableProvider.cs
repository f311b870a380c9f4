
/*
 * Hands out fresh variable names made of a prefix plus a counter. Each name is registered in
 * MathCommon.NameList and wrapped as a MathInfo of type Type, or of type Integer for order
 * variables. Each kind of variable has its own prefix and counter, so each kind is numbered on its
 * own. A provider can start from another's counters through UpdateFromProvider, and Update raises
 * the counters past variables that already exist, so new names do not clash with them. The static
 * predicates classify a variable by its first two characters and, for type variables, by its
 * namespace.
 */
namespace Pelvetro.Engine;
#pragma warning disable CS1591
public class OrderVariableProvider
{	private readonly List<MathInfo> orderVariables = new List<MathInfo>();
	private const string orderVarPrefix = ".O";
	private const string multOrderVarPrefix = ".n";
	private int orderVariableIndex;
	private int multOrderVariableIndex;

	public IEnumerable<MathInfo> OrderVariables => orderVariables;

	/// <summary>
	/// Only the two-character prefix is checked, with no namespace test; names shorter than two
	/// characters are not order variables.
	/// </summary>
	internal static bool IsOrderVariable(MathInfo expr)
	{	int nameID = expr.NameID;
		string variableName = MathCommon.NameList.GetName(nameID);
		if (variableName.Length < 2)
			return false;
		string prefix = variableName.Substring(0, 2);
		return  prefix == orderVarPrefix;
	}
	
	/// <summary>
	/// Successive calls give .O0, .O1 and so on, and each one is also kept in OrderVariables.
	/// </summary>
	internal MathInfo NextOrderVariable() 
	{	string orderVariableName = orderVarPrefix + orderVariableIndex;
		orderVariableIndex++;
		int nameID = MathCommon.NameList.RegisterName(orderVariableName, "TypeVariables");
		MathInfo variableExpr = new MathInfo(nameID, NamesTypes.Integer);
		orderVariables.Add(variableExpr);
		return variableExpr;
	}

	/// <summary>
	/// Gives .n0, .n1 and so on; unlike NextOrderVariable, these are not kept in OrderVariables.
	/// </summary>
	internal MathInfo NextMultipleOrderVariable()
	{	string orderVariableName = multOrderVarPrefix + multOrderVariableIndex;
		multOrderVariableIndex++;
		int nameID = MathCommon.NameList.RegisterName(orderVariableName, "TypeVariables");
		MathInfo variableExpr = new MathInfo(nameID, NamesTypes.Integer);
		return variableExpr;
	}
}

public class TypeVariableProvider
{	private string variableNamespace = "TypeVariables";
	private const string typeVarPrefix = ".V";
	private const string genericTypeVarPrefix = ".G";
	private const string undefinedTypeVarPrefix = ".U";
	private const string multipleTypeVarPrefix = ".M";
	protected const string mapTypeVarPrefix = ".A";
	private const string resultTypeVarPrefix = ".R";
	private const string originalTypeVarPrefix = ".T";
	private const string typeNTypeVarPrefix = ".Type";
	private const string orderTypeVarPrefix = "O";
	private int typeVariableIndex;
	private int genericTypeVariableIndex;
	private int undefinedTypeVariableIndex;
	private int multipleTypeVariableIndex;
	protected int mapTypeVariableIndex;
	private int resultTypeVariableIndex;
	private int originalVariableIndex;
	/// <summary>
	/// Starts at 1, so the first numbered type name is .Type1.
	/// </summary>
	private int numberedTypeIndex = 1;
	private int orderTypeIndex;
	protected List<MathInfo> mapTypeVariables = new List<MathInfo>();
	/// <summary>
	/// Receives every V, G, U, M and R variable made here, plus those recorded by Update. Numbered
	/// type names and order variables are not added.
	/// </summary>
	private List<MathInfo> allVariables = new List<MathInfo>();
	
	public IEnumerable<MathInfo> MapTypeVariables => mapTypeVariables;
	public IEnumerable<MathInfo> AllVariables => allVariables;
	
	public TypeVariableProvider()
	{
	}
	
	public TypeVariableProvider(TypeVariableProvider parentProvider)
	{	UpdateFromProvider(parentProvider);
	}
	
	/// <summary>
	/// Copies the counters and makes new lists. Later additions here do not change the parent's
	/// lists, and allocations here do not advance the parent's counters.
	/// </summary>
	internal void UpdateFromProvider(TypeVariableProvider parentProvider)
	{	variableNamespace = parentProvider.variableNamespace;
		typeVariableIndex = parentProvider.typeVariableIndex;
		genericTypeVariableIndex = parentProvider.genericTypeVariableIndex;
		undefinedTypeVariableIndex = parentProvider.undefinedTypeVariableIndex;
		multipleTypeVariableIndex = parentProvider.multipleTypeVariableIndex;
		mapTypeVariableIndex = parentProvider.mapTypeVariableIndex;
		originalVariableIndex = parentProvider.originalVariableIndex;
		resultTypeVariableIndex = parentProvider.resultTypeVariableIndex;
		numberedTypeIndex = parentProvider.numberedTypeIndex;
		orderTypeIndex = parentProvider.orderTypeIndex;
		mapTypeVariables = new List<MathInfo>(parentProvider.mapTypeVariables);
		allVariables = new List<MathInfo>(parentProvider.allVariables);
	}

	/// <summary>
	/// A type variable counts as explicit only when it is a .G variable. Expressions headed by To,
	/// ResultType or Subtype are not explicit, and neither is anything that contains a type
	/// variable. Every other expression is explicit.
	/// </summary>
	internal static bool IsExplicitType(MathInfo expr)
	{	if (expr.IsTypeVariable)
			return IsDotGVariable(expr);
		if (expr.NameID == NamesTypes.To)
			return false;
		if (expr.NameID == NamesCore.ResultType)
			return false;
		if (expr.NameID == NamesCore.Subtype)
			return false;
		if (TypeFunctions.GetTypeVariables(expr).Count() > 0)
			return false;
		return true;
	}
	
	internal static bool IsDotVVariable(MathInfo typeExpr)
	{	string typeVariableName = MathCommon.NameList.GetName(typeExpr.NameID);
		return typeVariableName.Length >= 2 && typeVariableName.Substring(0, 2) == typeVarPrefix && typeExpr.Namespace == "TypeVariables";
	}
	
	public static bool IsDotGVariable(MathInfo typeExpr)
	{	// G type variables are created by TypeVariableProvider in various ways.
		string typeVariableName = MathCommon.NameList.GetName(typeExpr.NameID);
		return typeVariableName.Length >= 2 && typeVariableName.Substring(0, 2) == genericTypeVarPrefix && typeExpr.Namespace == "TypeVariables";
	}
	
	public static bool IsDotRVariable(MathInfo typeExpr)
	{	string typeVariableName = MathCommon.NameList.GetName(typeExpr.NameID);
		return typeVariableName.Length >= 2 && typeVariableName.Substring(0, 2) == resultTypeVarPrefix && typeExpr.Namespace == "TypeVariables";
	}
	
	public static bool IsDotUVariable(MathInfo typeExpr)
	{	string typeVariableName = MathCommon.NameList.GetName(typeExpr.NameID);
		return typeVariableName.Length >= 2 && typeVariableName.Substring(0, 2) == undefinedTypeVarPrefix && typeExpr.Namespace == "TypeVariables";
	}
	
	/// <summary>
	/// Tests for the .T prefix in the Types namespace.
	/// </summary>
	public static bool IsDotUVariableOld(MathInfo typeExpr)
	{	string typeVariableName = MathCommon.NameList.GetName(typeExpr.NameID);
		return typeVariableName.Length >= 2 && typeVariableName.Substring(0, 2) == originalTypeVarPrefix && typeExpr.Namespace == "Types";
	}
	
	internal MathInfo NextUndefinedVariable() 
	{	string typeVariableName = undefinedTypeVarPrefix + undefinedTypeVariableIndex;
		undefinedTypeVariableIndex++;
		int nameID = MathCommon.NameList.RegisterName(typeVariableName, variableNamespace);
		MathInfo typeVariableExpr = new MathInfo(nameID, NamesTypes.Type);
		allVariables.Add(typeVariableExpr);
		return typeVariableExpr;
	}

	public MathInfo NextTypeVariable() 
	{	int typeVarNameID = NextTypeVariableNameID();
		MathInfo typeVariableExpr = new MathInfo(typeVarNameID, NamesTypes.Type);
		allVariables.Add(typeVariableExpr);
		return typeVariableExpr;
	}
	
	private int NextTypeVariableNameID() 
	{	string typeVariableName = typeVarPrefix + typeVariableIndex;
		typeVariableIndex++;
		int nameID = MathCommon.NameList.RegisterName(typeVariableName, variableNamespace);
		return nameID;
	}
	
	/// <summary>
	/// Returns the To name ID itself; no new name is made and mapTypeVariableIndex does not change.
	/// </summary>
	internal int NextMapTypeVariableNameID()
	{	return NamesTypes.To;
	}
	
	internal MathInfo NextGenericTypeVariable()
	{	string typeVariableName = genericTypeVarPrefix + genericTypeVariableIndex;
		genericTypeVariableIndex++;
		int nameID = MathCommon.NameList.RegisterName(typeVariableName, variableNamespace);
		MathInfo typeVariableExpr = new MathInfo(nameID, NamesTypes.Type);
		allVariables.Add(typeVariableExpr);
		return typeVariableExpr;
	}

	internal MathInfo NextMultipleTypeVariable() 
	{	string typeVariableName = multipleTypeVarPrefix + multipleTypeVariableIndex;
		multipleTypeVariableIndex++;
		int nameID = MathCommon.NameList.RegisterName(typeVariableName, variableNamespace);
		MathInfo typeVariableExpr = new MathInfo(nameID, NamesTypes.Type);
		allVariables.Add(typeVariableExpr);
		return typeVariableExpr;
	}

	internal MathInfo NextResultTypeVariable() 
	{	string typeVariableName = resultTypeVarPrefix + resultTypeVariableIndex;
		resultTypeVariableIndex++;
		int nameID = MathCommon.NameList.RegisterName(typeVariableName, variableNamespace);
		MathInfo typeVariableExpr = new MathInfo(nameID, NamesTypes.Type);
		allVariables.Add(typeVariableExpr);
		return typeVariableExpr;
	}

	/// <summary>
	/// Registered in the Types namespace rather than variableNamespace, and not added to
	/// allVariables.
	/// </summary>
	internal MathInfo NextNumberedTypeName() 
	{	string typeName = typeNTypeVarPrefix + numberedTypeIndex;
		numberedTypeIndex++;
		int nameID = MathCommon.NameList.RegisterName(typeName, "Types");
		MathInfo typeExpr = new MathInfo(nameID, NamesTypes.Type);
		return typeExpr;
	}
	
	/// <summary>
	/// The prefix O has no leading dot, so names made here do not match IsOrderVariable.
	/// </summary>
	internal MathInfo NextOrderVariable() 
	{	string typeName = orderTypeVarPrefix + orderTypeIndex;
		orderTypeIndex++;
		int nameID = MathCommon.NameList.RegisterName(typeName, variableNamespace);
		MathInfo typeExpr = new MathInfo(nameID, NamesTypes.Type);
		return typeExpr;
	}

	/// <summary>
	/// Each variable's kind comes from its namespace or from DefinedType.GetVariableCategory, and
	/// the matching counter is raised to one past its index if needed. For example, .V7 with
	/// typeVariableIndex at 3 sets the counter to 8, so the next NextTypeVariable gives .V8.
	/// Variables without a numeric index, or of another kind, are neither counted nor recorded.
	/// </summary>
	internal void Update(IEnumerable<MathInfo> uniqueVarList)
	{	foreach (MathInfo uniqueVar in uniqueVarList)
		{	TypeCategory category;
			if (uniqueVar.Namespace == "MapTypeVariables")
				category = TypeCategory.MapType;
			else
				category = DefinedType.GetVariableCategory(uniqueVar);
			int index = GetIndex(uniqueVar);
			if (index >= 0)
			{	switch (category)
				{	case TypeCategory.TypeVariable:
						if (index >= typeVariableIndex)
							typeVariableIndex = index + 1;
						allVariables.Add(uniqueVar);
						break;
					case TypeCategory.GenericType:
						if (index >= genericTypeVariableIndex)
							genericTypeVariableIndex = index + 1;
						allVariables.Add(uniqueVar);
						break;
					case TypeCategory.UndefinedVariable:
						if (index >= undefinedTypeVariableIndex)
							undefinedTypeVariableIndex = index + 1;
						allVariables.Add(uniqueVar);
						break;
					case TypeCategory.MapType:
						if (index >= mapTypeVariableIndex)
							mapTypeVariableIndex = index + 1;
						mapTypeVariables.Add(uniqueVar);
						break;
					case TypeCategory.TypeMultipleVariable:
						if (index >= multipleTypeVariableIndex)
							multipleTypeVariableIndex = index + 1;
						allVariables.Add(uniqueVar);
						break;
					case TypeCategory.ResultType:
						if (index >= resultTypeVariableIndex)
							resultTypeVariableIndex = index + 1;
						allVariables.Add(uniqueVar);
						break;
				}
			}
		}
	}
	
	/// <summary>
	/// Parses everything after the first two characters, so .V12 gives 12. Names of two characters
	/// or fewer, or with a non-numeric tail such as .Type3, give -1.
	/// </summary>
	private int GetIndex(MathInfo typeVar)
	{	string varName = MathCommon.NameList.GetName(typeVar.NameID);
		if (varName.Length > 2)
		{	if (int.TryParse(varName.Substring(2, varName.Length-2), out int index))
				return index;
		}
		return -1;
	}
}
#pragma warning restore CS1591
