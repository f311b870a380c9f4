/*
 * Runs type inference over one expression tree and keeps the per-term results. The constructor
 * always builds the defined terms. When the config has not finished TypeDefinitions, it builds a
 * base solution; if that build succeeds, it derives solution settings, finalizes type errors, and
 * copies the settings into TypeSettingsAll. It then narrows each type variable to its most
 * specific type and walks the tree into a TypeResult per expression ID, which becomes Solution.
 * These steps share BaseSolution, SolutionSettings and the type variable provider, so they must
 * run in this order.
 */
namespace Zenlavik.Engine
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// BaseSolution, SolutionSettings, Solution and DotTypeNLookup stay null when TypeDefinitions is
  /// already done, and the last three also stay null when the base build fails.
  /// </summary>
  internal class TermListV40
  {
    /// <summary>
    /// Root of the tree walked by BuildTypeResults and SetMostSpecificType; each node is keyed by
    /// its ID.
    /// </summary>
    internal MathInfo Expr;
    /// <summary>
    /// Per-term type information indexed by expression ID, built for every instance and read by Get
    /// and BuildTypeResults.
    /// </summary>
    private readonly DefinedTerms defined;
    internal TypeSolutionSettings SolutionSettings { get; private set; }
    internal TypeVariableSolutionV40 BaseSolution { get; private set; }
    /// <summary>
    /// Assigned at the end of BuildTypeSolution from the finished per-term results.
    /// </summary>
    internal Dictionary<MathInfo, MathInfo> DotTypeNLookup { get; set; }
    internal TypeSolution Solution { get; private set; }

    /// <summary>
    /// One provider is shared by the builder, the base solution and the TypeN conversion, so all of
    /// them draw variables from the same source.
    /// </summary>
    private readonly TypeVariableProvider variableProvider = new TypeVariableProvider();

    internal TermListV40(MathInfo expr, ITypeComparer typeComparer, TypeInferenceConfig config)
    {
      var timer1 = SymTimer.Start("TermList");
      SymTimer.SetEnable(false);

      this.Expr = expr;

      var builder = new TypeVariableBuilder(this.variableProvider);

      this.defined = new DefinedTerms(
        expr,
        config.RequiredType,
        builder,
        typeComparer);

      if (!config.Done(TypeInferenceProcessing.TypeDefinitions))
      {
        this.BaseSolution = new TypeVariableSolutionV40(
          this.defined,
          this.variableProvider,
          config,
          typeComparer);

        // The substitution limit check below runs whether or not Build returned true.
        if (this.BaseSolution.Build(this.defined))
        {
          var timerSettings = SymTimer.Start("BuildSolution1");
          TypeData data = this.BaseSolution.GetData();
          this.SolutionSettings = new TypeSolutionSettings(data, this.defined.Values, typeComparer);
          timerSettings.Stop();

          var timer2 = SymTimer.Start("BuildSolution2");
          // Order matters: BuildMostSpecificTypes reads TypeSettingsAll, so the finalized
          // TypeSettings must be copied into it first.
          this.SolutionSettings.FinalizeTypeErrors(data.OriginalPairsList, typeComparer);
          this.UpdateAllSolutionSettings();

          timer2.Stop();
          var timer3 = SymTimer.Start("BuildSolution3");
          this.BuildMostSpecificTypes(typeComparer);

          this.BuildTypeSolution(
            this.SolutionSettings.TypeSettings,
            this.defined.RequiredDefinedType,
            typeComparer);
          timer3.Stop();
        }

        // Throws even if Build succeeded and a Solution was produced.
        if (this.BaseSolution.OrderSubsitutionCount >= TypeInferencerLimits.MaxOrderSubstitution)
        {
          throw new SymTimeoutException(
            string.Format("Order substitution reached maximum allowed", expr.ToString()));
        }
      }

      SymTimer.SetEnable(true);
      timer1.Stop();
      _ = timer1.Elapsed;
    }

    /// <summary>
    /// Overwrites only keys already present in TypeSettingsAll; keys found only in TypeSettings are
    /// not added, and keys found only in TypeSettingsAll keep their values.
    /// </summary>
    private void UpdateAllSolutionSettings()
    {
      foreach (var pair in this.SolutionSettings.TypeSettings.Keys)
      {
        if (this.SolutionSettings.TypeSettingsAll.ContainsKey(pair))
        {
          this.SolutionSettings.TypeSettingsAll[pair] = this.SolutionSettings.TypeSettings[pair];
        }
      }
    }

    private void BuildMostSpecificTypes(ITypeComparer typeComparer)
    {
      // Memo of finished results, kept across all top-level variables so shared sub-variables are
      // resolved once.
      var specificType = new SymSettingList(ignoreDuplicateKeys: true);
      // Holds the variables on the current recursion path; it is cleared after each top-level
      // variable, while specificType persists.
      var inProgress = new HashSet<MathInfo>();

      // Keys are copied with ToList because the loop writes back into TypeSettings.
      foreach (var typeVar in this.SolutionSettings.TypeSettings.Keys.ToList())
      {
        this.SolutionSettings.TypeSettings[typeVar] =
          this.BuildMostSpecificType(typeVar, specificType, inProgress, typeComparer);
        inProgress.Clear();
      }
    }

    /// <summary>
    /// Starts from the variable's TypeSettingsAll entry, or from the variable itself when it has
    /// none. It may replace a List with a matching union, rebuild a polymorphic type from refined
    /// parameters, or replace a plain type variable with the union of its feeding types. Results
    /// are memoized in specificType.
    /// </summary>
    private MathInfo BuildMostSpecificType(
      MathInfo typeVar,
      SymSettingList specificType,
      HashSet<MathInfo> inProgress,
      ITypeComparer typeComparer)
    {
      if (specificType.Keys.Contains(typeVar))
      {
        return specificType[typeVar];
      }

      MathInfo assigned;
      if (this.SolutionSettings.TypeSettingsAll.ContainsKey(typeVar))
      {
        assigned = this.SolutionSettings.TypeSettingsAll[typeVar];
      }
      else
      {
        assigned = typeVar;
      }

      // On a cycle, the unrefined assignment is returned and not stored, so only the completed
      // outer call caches a result.
      if (inProgress.Contains(typeVar))
      {
        // We outputed the type to avoid self-referencing
        return assigned;
      }

      inProgress.Add(typeVar);

      if (assigned.NameID == NamesCode.List)
      {
        // If list is assigned to typeVar, see if a union type should replace it
        // Ex: List[T] = List{T={cDim}, F=Union{DimLst,List[cDim]}}, should be reassigned to Union{DimLst,List[cDim]}
        MathInfo unionType = this.BuildUnionType(typeVar, specificType, inProgress, typeComparer);
        // The union is used only when it equals one of the list's own alternatives by IsSameAs;
        // otherwise the List assignment stays.
        if (unionType != null && unionType.NameID != NamesCode.List && assigned.NameID == NamesCode.List)
        {
          foreach (var listInstance in assigned.Parameters)
          {
            // We can't SubstituteList(typeVar, unionType) because typevar could be different than listInstance.T
            if (listInstance.IsSameAs(unionType))
            {
              assigned = unionType;
              break;
            }
          }
        }
      }
      else if (typeVar.ParameterCount > 0 && assigned.NameID == typeVar.NameID)
      {
        // This section reorders polymorphic parameter arguments using the typecomparer 
        // CantorF((y%subL, cO, Integer), (x%subN, y%subL)) before: CantorF((cO, Integer, x%subN), (x%subN, y%subL))
        // Only need to call typeComparer.EvaluateType() if functions are commutative or associative
        var paramTypes = new List<MathInfo>();
        foreach (var parameter in typeVar)
        {
          paramTypes.Add(this.BuildMostSpecificType(parameter, specificType, inProgress, typeComparer));
        }

        assigned = new MathInfo(assigned.NameID, paramTypes, null, Predefined.TypeType, typeComparer);
      }
      else if (typeVar.IsTypeVariable && !TypeVariableProvider.IsDotRVariable(typeVar))
      {
        MathInfo unionType = this.BuildUnionType(typeVar, specificType, inProgress, typeComparer);
        // A List or Null union is discarded.
        if (unionType != null && unionType.NameID != NamesCode.List && unionType.NameID != NamesCode.Null)
        {
          // When the variable has an original condition, the union must match one of that
          // condition's type instances; otherwise it is accepted as is.
          if (this.BaseSolution.OriginalConditionList.ContainsKey(typeVar))
          {
            var firstOrDefaultUnion = this.BaseSolution.OriginalConditionList.Get(typeVar).TypeInstanceList.
              FirstOrDefault(instance => instance.IsSameAs(unionType));
            if (firstOrDefaultUnion != null)
            {
              assigned = unionType;
            }
          }
          else
          {
            assigned = unionType;
          }
        }
      }

      specificType.Add(typeVar, assigned);

      return assigned;
    }

    /// <summary>
    /// Collects the LHS type of every original pair whose RHS is typeVar and folds them into one
    /// type. With no such pair it returns null, and with one pair it returns that LHS unchanged.
    /// With pairs A→T and B→T, it builds TypeUnion(A, B), evaluates it, then evaluates list
    /// intersections and unions.
    /// </summary>
    private MathInfo BuildUnionType(
      MathInfo typeVar,
      SymSettingList specificType,
      HashSet<MathInfo> inProgress,
      ITypeComparer typeComparer)
    {
      MathInfo unionType = null;
      foreach (var pair in this.BaseSolution.OriginalPairsList.Pairs)
      {
        if (pair.RHSType.UniqueType.IsSameAs(typeVar))
        {
          MathInfo lhsType = pair.LHSType.UniqueType;
          // Only LHS types that are themselves settings keys are narrowed; any other LHS is used
          // as given.
          if (this.SolutionSettings.TypeSettingsAll.Keys.Contains(lhsType))
          {
            if (specificType.Keys.Contains(lhsType))
            {
              lhsType = specificType[lhsType];
            }
            else
            {
              // Recursively call to find most specific LHS
              lhsType = this.BuildMostSpecificType(lhsType, specificType, inProgress, typeComparer);
            }
          }

          if (unionType == null)
          {
            unionType = lhsType;
          }
          else
          {
            IEnumerable<MathInfo> parameters = MathCommon.GetParameters(unionType, lhsType);
            MathInfo typeUnion = new MathInfo(NamesCore.TypeUnion, parameters, null, Predefined.TypeType, typeComparer);
            // Each evaluation step falls back to its input when it returns null, so unionType is
            // never set back to null once a pair has matched.
            MathInfo evaluatedTypeUnion = typeComparer.EvaluateType(typeUnion) ?? typeUnion;
            unionType = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(evaluatedTypeUnion, typeComparer);
            unionType = unionType ?? evaluatedTypeUnion;
          }
        }
      }

      return unionType;
    }

    private void BuildTypeSolution(
      SymSettingList solution,
      DefinedType requiredDefinedType,
      ITypeComparer typeComparer)
    {
      var timer0 = SymTimer.Start($"BuildSolution3 - a");

      // With no required type, the root is checked against TypeObject.
      if (requiredDefinedType == null)
      {
        requiredDefinedType = new DefinedType(Predefined.TypeObject);
      }

      // Resolves the required type to a concrete type before the tree walk uses it as the root's
      // requirement.
      MathInfo definedType = this.BuildAssignedType(requiredDefinedType.UniqueType, solution, typeComparer);
      
      timer0.Stop();
      var timer1 = SymTimer.Start($"BuildSolution3 - b");

      var termSolution = new Dictionary<int, TypeResult>();
      this.BuildTypeResults(this.Expr, definedType, termSolution, solution, typeComparer);
      
      timer1.Stop();
      var timer2 = SymTimer.Start($"BuildSolution3 - c");

      // Must follow BuildTypeResults, because it reads the TypeResult of every node.
      this.SetMostSpecificType(this.Expr, termSolution, typeComparer);

      timer2.Stop();
      var timer3 = SymTimer.Start($"BuildSolution3 - d");
      this.DotTypeNLookup = TypeNLookup.ConvertToTypeNVariables(termSolution, this.variableProvider, typeComparer);

      this.Solution = new TypeSolution(termSolution);

      timer3.Stop();
    }

    /// <summary>
    /// Works post-order, so a parent sees its children's already-narrowed types. Explicit child
    /// types are joined into common; any non-explicit child blocks the parent's substitution. A
    /// parent whose type is a List and whose definition is not dynamic gets the narrowest list
    /// alternative that common fits.
    /// </summary>
    private void SetMostSpecificType(
      MathInfo expr,
      Dictionary<int, TypeResult> assignedTypes,
      ITypeComparer typeComparer)
    {
      var isExplicitType = true;
      MathInfo common = null;
      foreach (var param in expr.Parameters)
      {
        this.SetMostSpecificType(param, assignedTypes, typeComparer);
        // Relies on BuildTypeResults having added every node ID.
        TypeResult result = assignedTypes[param.ID];
        if (result.Type != null)
        {
          if (!this.IsExplicitType(result.Type, typeComparer))
          {
            isExplicitType = false;
          }
          else if (common == null)
          {
            common = result.Type;
          }
          else
          {
            var parameters = MathCommon.GetParameters(common, result.Type);
            common = typeComparer.EvaluateType(
              new MathInfo(NamesCore.TypeUnion, parameters, null, Predefined.TypeType, typeComparer));
          }
        }
      }

      if (expr.ParameterCount > 0 && common != null)
      {
        TypeResult assigned = assignedTypes[expr.ID];
        if (assigned.Type != null && !(assigned.ObjectDefinition is DynamicObjectDefinition))
        {
          if (isExplicitType && assigned.Type.NameID == NamesCode.List)
          {
            var substitute = this.GetMostSpecific(assigned.Type, common, typeComparer);

            // ex: Avg(t#) = Real[2,2], but arg t#[3,3] is immutable, but converts to Real[3,3].
            //     Note: Don't call MathCommon.GetCommonType since this will break matrix composition Dim[?n][2]
            if (substitute != null)
            {
              assigned.Type = substitute;
            }
          }
        }
      }
    }

    /// <summary>
    /// List types and old dotU variables are not explicit, and a map type is explicit only if all
    /// its parameters are. Any other type counts as explicit.
    /// </summary>
    private bool IsExplicitType(MathInfo typeExpr, ITypeComparer typeComparer)
    {
      var isExplicit = true;
      if (typeExpr.NameID == NamesCode.List)
      {
        isExplicit = false;
      }
      else if (TypeVariableProvider.IsDotUVariableOld(typeExpr))
      {
        isExplicit = false;
      }
      else if (typeComparer.IsMapTri(typeExpr) == TriState.Yes)
      {
        foreach (var parameter in typeExpr.Parameters)
        {
          if (!this.IsExplicitType(parameter, typeComparer))
          {
            isExplicit = false;
          }
        }
      }

      return isExplicit;
    }

    /// <summary>
    /// Among the alternatives of typeExpr that unionType is a subtype of, it keeps the narrowest.
    /// If P1 qualifies first and a later P2 is a subtype of P1, P2 replaces it. It returns null
    /// when none qualifies, and the caller then keeps the original.
    /// </summary>
    private MathInfo GetMostSpecific(MathInfo typeExpr, MathInfo unionType, ITypeComparer typeComparer)
    {
      MathInfo mostSpecific = null;
      foreach (var param in typeExpr.Parameters)
      {
        if (typeComparer.IsSubTypeTri(unionType, param) == TriState.Yes)
        {
          if (mostSpecific == null)
          {
            mostSpecific = param;
          }
          else if (typeComparer.IsSubTypeTri(param, mostSpecific) == TriState.Yes)
          {
            mostSpecific = param;
          }
        }
      }

      return mostSpecific;
    }

    /// <summary>
    /// Walks pre-order. Each node's result type is the solution value of its term's result type
    /// variable, and the node is flagged with an error when that type is not list-compatible with
    /// the type its parent requires. Each child then gets its own required type from the term.
    /// </summary>
    private void BuildTypeResults(
      MathInfo expr,
      MathInfo requiredType,
      Dictionary<int, TypeResult> assignedTypes,
      SymSettingList solution,
      ITypeComparer typeComparer)
    {
      TermTypeInfo term = this.defined[expr.ID];
      MathInfo definedType = solution[term.DefinedTypes.ResultType.UniqueType];
      IObjectDefinition assigned = term.SelectObjectDefinition(expr, definedType, typeComparer);

      var typeResult = new TypeResult(definedType, expr.NameID, assigned);
      if (!TypeFunctions.IsListCompatible(typeResult.Type, requiredType, typeComparer))
      {
        typeResult.ErrorMessage = new TypeErrorMessage(requiredType);
      }

      // Dictionary.Add throws on a repeated key, so every expression ID in the tree must be
      // unique.
      assignedTypes.Add(expr.ID, typeResult);

      // Parameter positions are 1-based here and 0-based in GetRequiredType, hence index - 1.
      for (var index = 1; index <= expr.ParameterCount; index++)
      {
        MathInfo param = expr.Parameter(index);
        MathInfo defined = GetRequiredType(index - 1, term, solution);
        this.BuildTypeResults(param, defined, assignedTypes, solution, typeComparer);
      }
    }

    /// <summary>
    /// Parameters beyond the term's defined types require only TypeObject; with two defined types,
    /// paramIndex 2 gets TypeObject.
    /// </summary>
    private static MathInfo GetRequiredType(int paramIndex, TermTypeInfo term, SymSettingList solution)
    {
      MathInfo definedType = Predefined.TypeObject;
      if (term.DefinedTypes.Count > paramIndex)
      {
        DefinedType definedTypeSetting = term.DefinedTypes.Types.ElementAt(paramIndex);
        definedType = solution[definedTypeSetting.UniqueType];
      }

      return definedType;
    }

    /// <summary>
    /// Returns the type unchanged when it has no type variables, or its direct solution entry when
    /// there is one. Otherwise each map type variable that has a solution is renamed to its solved
    /// name, and the remaining variables are substituted from the solution.
    /// </summary>
    private MathInfo BuildAssignedType(MathInfo typeExpr, SymSettingList solution, ITypeComparer typeComparer)
    {
      if (!typeExpr.ContainsTypeVariables)
      {
        return typeExpr;
      }

      if (solution.ContainsKey(typeExpr))
      {
        return solution[typeExpr];
      }

      // Might need to re-build solution from dotR to dotN within the map first.
      // Ex, map M1: M1 = ffApply((Cantor)F1, Cantor), F2=ExtendPairR((Cantor)F1)
      // Solution requires K1 = Cantor: 
      //   M1 = Map{K1, Sym:Integer{}, Sym:Integer{}}, F1 = Map{Term{Cantor}, Sym:Integer{}, Sym:Integer{}}, 
      //   F2 = Map{Term{Cantor}, Sym:Integer{}, Sym:Sequence(Sym:Integer{})}, Cantor = Simple
      // Need to set explicit type of M1, F1, F2 before building F2. Note: problem of not being explicit
      // But ignore converting dotN to dotR here since Nordero won't allow for dotR=>dotN 
      foreach (var map in GetMapTypeVariables(typeExpr))
      {
        if (solution.ContainsKey(map))
        {
          MathInfo mapLHS = solution[map];
          // Rename matches on NameID only, so every occurrence of that map name inside typeExpr is
          // renamed.
          typeExpr = typeExpr.Rename(map.NameID, mapLHS.NameID);
          if (typeExpr == null)
          {
            throw new Exception("Unexpected null");
          }
        }
      }

      return solution.MakeSubstitutions(typeExpr, true, typeComparer);
    }

    /// <summary>
    /// Yields map type variables depth-first, including nested ones. Each is given in the
    /// ReplaceParameterAndType form with null parameters and its own expression type, which is the
    /// form looked up in the solution.
    /// </summary>
    private IEnumerable<MathInfo> GetMapTypeVariables(MathInfo typeExpr)
    {
      if (TypeFunctions.IsMapTypeVariable(typeExpr))
      {
        yield return typeExpr.ReplaceParameterAndType(null, typeExpr.ExpressionType, null);
      }

      foreach (var param in typeExpr.Parameters)
      {
        foreach (var map in this.GetMapTypeVariables(param))
        {
          yield return map;
        }
      }
    }

    [SuppressMessage("Microsoft.Naming", "CA1716", Justification = "This method is already in use")]
    public TermTypeInfo Get(MathInfo expr)
    {
      return this.defined[expr.ID];
    }
  }
}
