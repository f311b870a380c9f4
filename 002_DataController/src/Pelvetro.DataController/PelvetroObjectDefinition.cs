 /*
  * Wraps one object definition so its type information and clauses can be inferred and built on
  * demand. It is filled either by copying flags, type definition and module items from a
  * MathObjectDefinition, or directly from a name and a type expression. The expected order is
  * InitializeClauses, which sets TypeDefInfo first if it is missing, then BuildClauses, which
  * reads each clause's ClauseInfo. ClearClauses resets that cached info so the next
  * InitializeClauses infers every clause again. ToSym turns the definition, its properties and its
  * clauses back into a single ObjectDefinition expression.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;

namespace Pelvetro.DataController;

public class PelvetroObjectDefinition : IObjectDefinition
  {
  /// <summary>
  /// Counter shared by every instance; each constructor takes its current value as ID and then
  /// increments it, so instances are numbered in creation order starting at 0.
  /// </summary>
  private static int nextId = 0;

  public int ID;

  /// <summary>
  /// Update fills both lists together, so the SymObjectItem at each index wraps the module item at
  /// the same index in moduleItems; the second constructor adds only a SymObjectItem and leaves
  /// moduleItems empty.
  /// </summary>
  readonly List<SymObjectItem> pelvetroItems = new();
  readonly List<ModuleItemContainer> moduleItems = new();

  public IEnumerable<SymObjectItem> SymItems => pelvetroItems;

  public bool IsNamespace
    {
    get
      {
      // All three tests must hold: the namespace name is "NamespaceObjects", the type definition
      // has no parameters, and its result type is a Member named NamesTypes.Namespace.
      if (MathCommon.NameList.GetNamespaceName(NameID) == "NamespaceObjects"
        && TypeDefinition.ParameterCount == 0 && TypeDefinition.ResultType is Member member 
        && member.NameID == NamesTypes.Namespace)
        {
        return true;
        }
      return false;
      }
    }

  public int NameID { get; private set; }
  public bool IsListObject { get; private set; }
  public bool IsMonoid { get; private set; }
  public bool IsCommutative { get; private set; }
  public bool IsDeprecated { get; private set; }
  public bool IsFunction
    {
    get
      {
      // Any function among the module items makes the whole definition a function; with an empty
      // list, as after the second constructor, the result is false.
      foreach (ModuleItemContainer item in moduleItems)
        {
        if (item.Item.IsFunction)
          return true;
        }
      return false;
      }
    }

  public bool IsType { get; private set; }
  public bool IsVariable { get; private set; }
  public MathTypeDefinition TypeDefinition { get; private set; }
  public MathInfo TypeDefInfo { get; private set; } = null;
  public MathInfo TypeDefConditions { get; private set; } = null;
  public bool IsValid { get; set; }
  public MathTypeKey Key { get; private set; }

  public IEnumerable<ModuleItemContainer> ModuleItems => moduleItems;

  public PelvetroObjectDefinition(MathObjectDefinition objDef)
    {
    ID = nextId++;
    Update(objDef);
    }

  public void Update(MathObjectDefinition objDef)
    {
    // Clearing first makes a repeated Update replace the items instead of appending to them;
    // IsValid is also set back to true.
    pelvetroItems.Clear();
    moduleItems.Clear();

    NameID = objDef.NameID;
    IsListObject = objDef.IsListObject;
    IsMonoid = objDef.IsMonoid;
    IsCommutative = objDef.IsCommutative;
    IsDeprecated = objDef.IsDeprecated;
    IsType = objDef.IsType;
    IsVariable = objDef.IsVariable;
    IsValid = true;
    // The type expression is wrapped in a new MathTypeDefinition instead of reusing objDef's
    // wrapper. TypeDefInfo is copied as is and may be null until InitializeTypeDefInfo runs.
    TypeDefinition = new MathTypeDefinition(objDef.TypeDefinition.TypeDefinition);
    TypeDefInfo = objDef.TypeDefInfo;
    TypeDefConditions = objDef.TypeDefConditions;
    Key = objDef.Key;

    foreach (ModuleItemContainer item in objDef.ModuleItems)
      {
      SymObjectItem pelvetroItem = new SymObjectItem(item);
      pelvetroItems.Add(pelvetroItem);
      moduleItems.Add(item);
      }
    }

  /// <summary>
  /// Key is not assigned here. TypeDefInfo is inferred from the whole type definition expression,
  /// not from parameter 1 of the inferred result as in the general branch of InitializeTypeDefInfo.
  /// </summary>
  public PelvetroObjectDefinition(int nameId, MathOnlyObj typeDefinition, ITypeComparer typeComparer, MathInfo properties = null,
    bool isListObject = false, bool isMonoid = false, bool isCommutative = false, bool isType = false, bool isVariable = false)
    {
    ID = nextId++;
    NameID = nameId;

    IsListObject = isListObject;
    IsMonoid = isMonoid;
    IsCommutative = isCommutative;
    IsType = isType;
    IsVariable = isVariable;
    TypeDefinition = new MathTypeDefinition(typeDefinition);

    TypeDefInfo = TypeInferencer.Inference(TypeDefinition.TypeDefinition, typeComparer);

    SymObjectItem pelvetroItem = new SymObjectItem(properties, null);
    pelvetroItems.Add(pelvetroItem);
    }

  /// <summary>
  /// Flattens the properties of all items in item order; the enumeration is lazy, so each pass sees
  /// the items as they are at that moment.
  /// </summary>
  public IEnumerable<ObjectProperty> GetProperties()
    {
    foreach (SymObjectItem item in pelvetroItems)
      {
      foreach (ObjectProperty property in item.Properties)
        yield return property;
      }
    }

  /// <summary>
  /// Parameter 1 of the type definition is the result expression. Type with a parameterless result
  /// becomes TypeType. To becomes To(Type, To(Type, Type)) and is re-inferred from the result when
  /// that structure does not match. IsSubtype becomes To(Type, To(Type, Bool)). TypeDefinition
  /// names become To(Type, TypeDefinition) for one parameter or To(Type, To(Bool, TypeDefinition))
  /// for two; any other count leaves TypeDefInfo unchanged.
  /// </summary>
  public void InitializeTypeDefInfo(ITypeComparer typeComparer)
    {
    MathOnlyObj result = TypeDefinition.TypeDefinition.Parameter(1);

    if (NameID == NamesTypes.Type && result.ParameterCount == 0)
      TypeDefInfo = Predefined.TypeType;
    else if (NameID == NamesTypes.To)
      {
      MathInfo innerType = new MathInfo(NamesTypes.To, new List<MathInfo>() { Predefined.TypeType, Predefined.TypeType },
        null, Predefined.TypeType, typeComparer);
      TypeDefInfo = new MathInfo(NamesTypes.To, new List<MathInfo>() { Predefined.TypeType, innerType },
        null, Predefined.TypeType, typeComparer);
      if (!new MathOnlyObj(TypeDefInfo).IsSameAs(result))
        TypeDefInfo = TypeInferencer.Inference(result, typeComparer);
      }
    else if (NameID == NamesSym.IsSubtype)
      {
      MathInfo innerType = new MathInfo(NamesTypes.To, new List<MathInfo>() { Predefined.TypeType, Predefined.TypeBool },
        null, Predefined.TypeType, typeComparer);
      TypeDefInfo = new MathInfo(NamesTypes.To, new List<MathInfo>() { Predefined.TypeType, innerType },
        null, Predefined.TypeType, typeComparer);
      }
    else if (NameID == NamesCode.TypeDefinition || NameID == NamesCode.TypeDefinition1)
      {
      if (TypeDefinition.ParameterCount == 1)
        {
        TypeDefInfo = new MathInfo(NamesTypes.To, new List<MathInfo>() { Predefined.TypeType, Predefined.TypeTypeDefinition },
          null, Predefined.TypeType, typeComparer);
        }
      else if (TypeDefinition.ParameterCount == 2)
        {
        MathInfo innerType = new MathInfo(NamesTypes.To, new List<MathInfo>() { Predefined.TypeBool, Predefined.TypeTypeDefinition },
          null, Predefined.TypeType, typeComparer);
        TypeDefInfo = new MathInfo(NamesTypes.To, new List<MathInfo>() { Predefined.TypeType, innerType },
          null, Predefined.TypeType, typeComparer);
        }
      }
    else
      {
      // General case: infer the whole definition, keep parameter 1 as the type and an optional
      // parameter 2 as the conditions.
      MathInfo typeInfo = TypeInferencer.Inference(TypeDefinition.TypeDefinition, typeComparer);
      TypeDefInfo = typeInfo.Parameter(1);
      if (typeInfo.ParameterCount == 2)
        TypeDefConditions = typeInfo.Parameter(2);
      }
    }

  public bool IsCompatibleType(MathInfo typeExpr, int paramCount, ITypeComparer typeComparer)
  {
  return false;
  }

  /// <summary>
  /// Builds ObjectDefinition(name, type, box, box) so that inference can type the first two
  /// parameters, then swaps the two empty boxes for the property list and the clause list.
  /// </summary>
  public MathInfo ToSym(ITypeComparer typeComparer)
    {
    MathOnlyObj defExpr = MathCommon.NewObjectName(NameID);
    MathOnlyObj objExpr = new MathOnlyObj(NamesCore.ObjectDefinition);
    objExpr.Add(defExpr);
    objExpr.Add(TypeDefinition.TypeDefinition);
    objExpr.Add(MathCommon.NewEmptyBox());
    objExpr.Add(MathCommon.NewEmptyBox());

    MathInfo objInfo = TypeInferencer.Inference(objExpr, typeComparer);

    // Properties without ExprInfo are typed first, so the Select below collects no null infos.
    foreach (ObjectProperty property in GetProperties())
      {
      if (property.ExprInfo is null)
        {
        property.UpdateTypeInfo(typeComparer);
        }
      }

    MathInfo propertyInfo = new MathInfo(NamesProperties.Properties, GetProperties().Select(p => p.ExprInfo),
      null, Predefined.TypePropertyList, typeComparer);

    IEnumerable<MathInfo> clauseInfos = GetClauseToPelvetro(typeComparer);
    MathInfo clauseListInfo = new MathInfo(NamesCore.ClauseList, clauseInfos, null, Predefined.TypeClauseList, typeComparer);

    // Parameters 1 and 2 come from the inference; 3 and 4 are replaced, and the expression type is
    // kept.
    objInfo = objInfo.ReplaceParameterAndType(
      new List<MathInfo>() { objInfo.Parameter(1), objInfo.Parameter(2), propertyInfo, clauseListInfo },
      objInfo.ExpressionType, null);
    return objInfo;
    }

  /// <summary>
  /// Uses a clause's cached ClauseInfo when it has one; otherwise it infers the clause without
  /// storing the result, so ToSym leaves the clauses unchanged.
  /// </summary>
  private IEnumerable<MathInfo> GetClauseToPelvetro(ITypeComparer typeComparer)
    {
    foreach (SymClause clause in Clauses())
      {
      if (clause.ClauseInfo is null)
        yield return TypeInferencer.Inference(clause.Clause, typeComparer);
      else
        yield return clause.ClauseInfo;
      }
    }

  private IEnumerable<SymClause> Clauses()
    {
    foreach (SymObjectItem item in pelvetroItems)
      {
      foreach (SymClause clause in item.Clauses)
        yield return clause;
      }
    }

  /// <summary>
  /// Restricts items to one owner; PelvetroObjectTypeList calls the two methods below once per
  /// owner, in document order.
  /// </summary>
  private IEnumerable<SymObjectItem> GetItems(int ownerNameId)
    {
    return pelvetroItems.Where(i => i.OwnerNameID == ownerNameId);
    }

  internal IEnumerable<SymClause> GetClauses(int ownerNameId)
    {
    foreach (SymObjectItem item in GetItems(ownerNameId))
      {
      foreach (SymClause clause in item.Clauses)
        yield return clause;
      }
    }

  internal IEnumerable<ObjectProperty> GetFunctionProperties(int ownerNameId)
    {
    foreach (SymObjectItem item in GetItems(ownerNameId))
      {
      foreach (ObjectProperty property in item.Properties)
        yield return property;
      }
    }

  /// <summary>
  /// Once ClauseInfo is null, InitializeClauses infers the clause again on its next call.
  /// </summary>
  internal void ClearClauses()
    {
    foreach (SymObjectItem item in pelvetroItems)
      {
      foreach (SymClause clause in item.Clauses)
        {
        clause.ClauseInfo = null;
        }
      }
    }

  /// <summary>
  /// Only clauses whose ClauseInfo is null are inferred, each against the definition's required
  /// type, with its highlight cleared beforehand.
  /// </summary>
  public void InitializeClauses(ITypeComparer typeComparer, BuildLogInfo logInfo)
    {
    if (TypeDefInfo is null)
      InitializeTypeDefInfo(typeComparer);

    MathInfo requiredType = TypeDefinition.GetRequiredType(typeComparer);

    foreach (SymObjectItem item in pelvetroItems)
      {
      foreach (SymClause clause in item.Clauses)
        {
        if (clause.ClauseInfo is null)
          {
          clause.Clause.ClearHighlight();
          TypeInferenceConfig config = new TypeInferenceConfig(requiredType);
          clause.ClauseInfo = TypeInferencer.Inference(clause.Clause, typeComparer, config);
          }
        }
      }
    }

  /// <summary>
  /// Reads the ClauseInfo set by InitializeClauses. The check for a BuildClause definition uses the
  /// comparer passed in, even when building switches to the startup comparer.
  /// </summary>
  public void BuildClauses(IObjectDataProvider dataProvider, ITypeComparer typeComparer, bool typesTypeComparer, BuildLogInfo logInfo)
    {
    bool buildFunctionExists = (typeComparer.GetObjectDefinitionList(NamesBuild.BuildClause) is not null);
    ITypeComparer localComparer = typeComparer;
    if (typesTypeComparer)
      localComparer = dataProvider.StartupTypeComparer;

    MathContext context = new MathContext(null, dataProvider, localComparer, ExecDetailStatus.DetailsOff);

    foreach (SymObjectItem item in pelvetroItems)
      {
      foreach (SymClause clause in item.Clauses)
        {
        // Definitions in the "Build" namespace, and every definition when no BuildClause exists,
        // get their inferred clause copied as the executable clause; the rest are passed through
        // ExprBuilder.
        if (IsBuildFunction())
          clause.ExeClauseInfo = clause.ClauseInfo;
        else if (buildFunctionExists)
          {
          _ = SymLogs.Elapsed;
          MathInfo exeRunner = ExprBuilder.BuildClause(clause.ClauseInfo, context, null);
          clause.BuildExeClauseList(exeRunner);
          }
        else
          clause.ExeClauseInfo = clause.ClauseInfo;
        }
      }
    }

  private bool IsBuildFunction()
    {
    string moduleName = MathCommon.NameList.GetNamespaceName(NameID);
    return (moduleName == "Build");
    }

  }
