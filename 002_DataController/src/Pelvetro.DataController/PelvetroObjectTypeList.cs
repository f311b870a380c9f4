 /*
  * Holds every PelvetroObjectDefinition that shares one name, keyed by MathTypeKey, and stores its
  * clause status in the ObjectDefinitionTypeList it wraps. Callers can look a definition up by
  * key, filter definitions by validity and arity, or gather clauses into a MathFunction.
  * GetClauses does that gathering only once the status shows the types are initialized. ToSym
  * lists the symbolic form of every definition.
  */
 using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using Pelvetro.Engine;

namespace Pelvetro.DataController;

  /// <summary>
  /// A list of object definitions that reference the same name.
  /// </summary>
  public class PelvetroObjectTypeList : IObjectTypeList
    {
    private readonly ObjectDefinitionTypeList objDef;
    /// <summary>
    /// Add uses Dictionary.Add, so a duplicate or null Key throws.
    /// </summary>
    private readonly Dictionary<MathTypeKey, PelvetroObjectDefinition> objectList = new Dictionary<MathTypeKey, PelvetroObjectDefinition>();
    public int ID;
    public BuildClausesProcessorTask BuildTask;

    private static int nextId = 0;
    public SymObjectStatus ClauseStatus
      {
      // The status is read from and written to the wrapped list, so both objects always see the
      // same value; the constructor resets it to Uninitialized.
      get => objDef.ClauseStatus;
      set => objDef.ClauseStatus = value;
      }

    public PelvetroObjectTypeList(ObjectDefinitionTypeList objDef)
      {
      this.objDef = objDef;
      NameID = objDef.NameID;
      ClauseStatus = SymObjectStatus.Uninitialized;
      ID = nextId++;
      }

    public void Add(PelvetroObjectDefinition objectDefinition)
      {
      objectList.Add(objectDefinition.Key, objectDefinition);
      }

    public void ClearChanged() { objDef.Changed = false; }

    public int NameID { get; private set; }
    public bool IsFunction =>
      (objectList.Values.FirstOrDefault(objDef => objDef.IsFunction) is not null);

    public int Count => objectList.Count;

    /// <summary>
    /// True if at least one definition is valid; an empty list gives false.
    /// </summary>
    public bool IsValid => (Items.FirstOrDefault(objDef => objDef.IsValid) is not null);

    public IEnumerable<IObjectDefinition> Items => objectList.Values;

    public IObjectDefinition GetObjectDefinition(MathInfo expr)
      {
      // A missing or null key yields null instead of an exception.
      if (expr.Key is null || !objectList.ContainsKey(expr.Key))
        return null;

      return objectList[expr.Key]; ;
      }

    public IEnumerable<IObjectDefinition> ConsistentObjectDefinitions(MathInfo expr, bool includeDeprecated = false)
      {
      foreach (IObjectDefinition objDef in Items)
        {
        if (objDef.IsValid && (objDef.IsDeprecated == false || includeDeprecated == true))
          {
          // List objects and variables match any arity; other definitions need at least as many
          // parameters as the expression, so a 3-parameter definition matches a 2-argument call
          // but not a 4-argument one.
          if (objDef.IsListObject || objDef.IsVariable || objDef.TypeDefinition.ParameterCount >= expr.ParameterCount)
            yield return objDef;
          }
        }
      }

    public void PrioritizeBuild()
      {
      // Runs a pending build task at once on the current synchronization context and then
      // notifies; nothing happens when no task is attached.
      if(BuildTask != null)
        {
        BuildTask.Process(SynchronizationContext.Current);
        BuildTask.NotifyTask?.Notify(BuildTask);
        }
      }
    /// <summary>
    /// For each owner in documentOrder, each matching definition adds that owner's clauses unless
    /// an earlier owner marked it with Override. The mark is set after that owner's clauses are
    /// added. Example: order [A, B], where D has Override in A, so A's clauses for D are added and
    /// B's are skipped.
    /// </summary>
    public void GetClauses(List <MathInfo> exprParamTypes, MathFunction function, 
      List<int> documentOrder, ITypeComparer typeComparer)
      {
      if (ClauseStatus == SymObjectStatus.TypesInitialized || ClauseStatus == SymObjectStatus.SymInitialized || ClauseStatus == SymObjectStatus.BuildError)
        {
        List<PelvetroObjectDefinition> baseObjectDefinitions = BuildMatchingDefinitionList(exprParamTypes, typeComparer);
        List<PelvetroObjectDefinition> overrideObjectDefinitions = new List<PelvetroObjectDefinition>();
        foreach(int ownerNameId in documentOrder)
          {
          foreach (PelvetroObjectDefinition baseDefinition in baseObjectDefinitions)
            {
            if (!overrideObjectDefinitions.Contains(baseDefinition))
              function.AddRange(baseDefinition.GetClauses(ownerNameId));

            foreach (ObjectProperty property in baseDefinition.GetFunctionProperties(ownerNameId))
              {
              if (property.Expression.NameID == NamesCode.Override && !overrideObjectDefinitions.Contains(baseDefinition))
                overrideObjectDefinitions.Add(baseDefinition);
              }
            }
          }
        }
      else
        {
        // With any other status the function is marked unbuilt and no clauses are added.
        function.IsBuilt = false;
        }
      }

    /// <summary>
    /// Only valid definitions are considered, and their TypeDefInfo is initialized on demand. List
    /// objects and every definition under SymTypeCompare are kept; otherwise the parameter count
    /// must equal the number of argument types.
    /// </summary>
    private List<PelvetroObjectDefinition> BuildMatchingDefinitionList(List<MathInfo> exprParamTypes, ITypeComparer typeComparer)
      {
      List<PelvetroObjectDefinition> baseObjectDefinitions = new List<PelvetroObjectDefinition>();

      foreach (PelvetroObjectDefinition objDef in objectList.Values.Where(objDef => objDef.IsValid))
        {
        if (objDef.TypeDefInfo is null)
          objDef.InitializeTypeDefInfo(typeComparer);

        if (objDef.IsListObject)
          baseObjectDefinitions.Add(objDef);
        else if (typeComparer.WhichComparer == WhichTypeComparer.SymTypeCompare)
          baseObjectDefinitions.Add(objDef);
        else if (objDef.TypeDefinition.ParameterCount == exprParamTypes.Count)
          {
            baseObjectDefinitions.Add(objDef);
          }
        }
      return baseObjectDefinitions;
      }

    /// <summary>
    /// Folds from the last parameter: [P1, P2] with result R gives To(P1, To(P2, R)). It removes
    /// items from the list it is given, so the caller's list ends up empty.
    /// </summary>
    private MathInfo BuildTypeExpr(List<MathInfo> exprParamTypes, MathInfo typeExpr, ITypeComparer typeComparer)
      {
      if (exprParamTypes.Count == 0)
        return typeExpr;
      MathInfo paramType = exprParamTypes[exprParamTypes.Count - 1];
      exprParamTypes.RemoveAt(exprParamTypes.Count - 1);
      MathInfo newTypeExpr = new MathInfo(NamesTypes.To, new List<MathInfo>() { paramType, typeExpr }, null, Predefined.TypeType, typeComparer);

      return BuildTypeExpr(exprParamTypes, newTypeExpr, typeComparer);
      }

    public MathInfo ToSym(ITypeComparer typeComparer)
      {
      IEnumerable<MathInfo> typeDefinitionList = Items.Select(objDef => objDef.ToSym(typeComparer));
      return new MathInfo(NamesCode.List, typeDefinitionList, null, Predefined.TypeObject, typeComparer);
      }

    public override string ToString() { return "PelvetroObjectTypeList - " + MathCommon.NameList.GetName(NameID);}
    }
