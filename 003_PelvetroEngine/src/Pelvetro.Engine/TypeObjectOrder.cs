/*
 * Sorts a set of type-order term pairs into consistent and invalid ones, and picks the type
 * variables that are to be read as the object type. The constructor wraps each TermPair in a
 * TypeOrderPair that holds its symbolic form. It trims pairs that carry no constraint, collapses
 * explicit types to one shared zero marker, and drops pairs whose explicit arrow order is above
 * the smallest order seen for the same variable. It then greedily chooses variables whose
 * replacement by the object type lowers the count of inconsistent pairs. A pair counts as
 * inconsistent if, after copying the pairs and removing variables through three rounds of
 * substitution, the ITypeComparer rules it out. Pairs still inconsistent at the end are added to
 * invalidTermPairs, and both result sets are exposed as sequences.
 */
namespace Pelvetro.Engine;

internal class TypeObjectOrder
{
    /// <summary>
    /// Variables chosen to stand for the object type; being a set, a variable picked in two rounds
    /// is held once.
    /// </summary>
    private readonly HashSet<MathInfo>       objectOrderVariables = []; 
    /// <summary>
    /// Original pairs judged inconsistent, either by explicit order in the constructor or by the
    /// final check after object variables are applied.
    /// </summary>
    private readonly HashSet<TermPair>       invalidTermPairs     = [];
    /// <summary>
    /// Shared marker that every explicit type collapses to, so explicit types compare equal to each
    /// other in IsRemovable and are matched by GetNoneSubstitution.
    /// </summary>
    private readonly static MathInfo         zeroOrder            = new(MathCommon.NameList.RegisterName("zero.", "Types"),NamesTypes.Type);
    
    internal static int                      MaxInconsistencyCount;
    
    public TypeObjectOrder(IEnumerable<TermPair> originalPairs, ITypeComparer typeComparer)
    {
        var orderPairs = new List<TypeOrderPair>();

        foreach (TermPair originalPair in originalPairs) orderPairs.Add(new TypeOrderPair(originalPair, typeComparer));

        // The discard steps see the forms produced by ToSym, before explicit types are collapsed
        // to zeroOrder.
        DiscardResultTypePairs(orderPairs);
        DiscardRHSObjectPairs(orderPairs);
        DiscardSingleEntryVariables(orderPairs);
        ReplaceExplicitTypes(orderPairs);

        // GetExplicitInconsistencies returns a finished list, so removing from orderPairs inside
        // this loop does not touch the sequence being walked; removed pairs take no part in
        // choosing object variables.
        foreach (TypeOrderPair explicitInconsistency in GetExplicitInconsistencies(orderPairs))
        {
            invalidTermPairs.Add(explicitInconsistency.OriginalPair);
            orderPairs.Remove(explicitInconsistency);
        }

        // Rewrites orderPairs in place with every accepted object variable, so the final check
        // below runs against the rewritten pairs.
        SetObjectOrderVariables(orderPairs, typeComparer);

        foreach (TypeOrderPair inconsistentTypeOrderPair in GetInconsistentPairs(orderPairs, typeComparer)) invalidTermPairs.Add(inconsistentTypeOrderPair.OriginalPair);
    }
    internal IEnumerable<MathInfo> ObjectOrderVariables => objectOrderVariables;
    internal IEnumerable<TermPair> InvalidTermPairs     => invalidTermPairs;

    /// <summary>
    /// Removes pairs whose left side is ResultType applied to exactly one argument; looping over a
    /// ToList snapshot lets the loop remove from the list it reads.
    /// </summary>
    private void DiscardResultTypePairs(List<TypeOrderPair> pairs)
    {
        foreach (var pair in pairs.ToList())
        {
            MathInfo lhs = pair.NewPair.Parameter(1);
            if (lhs.NameID != NamesCore.ResultType || lhs.ParameterCount != 1) continue;
            pairs.Remove(pair);
        }
    }
    /// <summary>
    /// Removes pairs whose right side is the bare Object type with no parameters. GetUpdatedPairs
    /// calls it again after each variable is replaced by Predefined.TypeObject.
    /// </summary>
    private void DiscardRHSObjectPairs(List<TypeOrderPair> pairs)
    {
        foreach (var pair in pairs.ToList())
        {
            MathInfo rhs = pair.NewPair.Parameter(2);
            if (rhs.NameID != NamesTypes.Object || rhs.ParameterCount != 0) continue;
            pairs.Remove(pair);
        }
    }
 
    /// <summary>
    /// Removes a pair that is the only mention of some variable, when that variable is one whole
    /// side and the other side has no type variables, e.g. T ≤ v with T free of variables and v
    /// found nowhere else.
    /// </summary>
    private void DiscardSingleEntryVariables(List<TypeOrderPair> pairs)
    {
        // Maps each variable to the pairs that mention it, with one entry per side it appears on,
        // so a variable on both sides of one pair has two entries and never qualifies below.
        var allVariables = new Dictionary<MathInfo, List<TypeOrderPair>>();

        foreach (var currentPair in pairs)
        {
            foreach (var variable in TypeFunctions.GetTypeVariables(currentPair.NewPair.Parameter(1)))
            {
                if (allVariables.ContainsKey(variable)) allVariables[variable].Add(currentPair);
                else allVariables.Add(variable, [currentPair]);
            }

            foreach (var variable in TypeFunctions.GetTypeVariables(currentPair.NewPair.Parameter(2)))
            {
                if (allVariables.ContainsKey(variable)) allVariables[variable].Add(currentPair);
                else allVariables.Add(variable, [currentPair]);
            }
        }

        // allVariables is not changed inside the loop; a pair removed earlier for another variable
        // makes a later Remove return false with no effect.
        foreach (var variable in allVariables.Where(variable => variable.Value.Count == 1))
        {
            TypeOrderPair pair = variable.Value.First();
            
            if (pair.NewPair.Parameter(2).IsSameAs(variable.Key) && TypeFunctions.GetTypeVariables(pair.NewPair.Parameter(1)).Count() == 0)
            {
                pairs.Remove(pair);
            }
            else if (pair.NewPair.Parameter(1).IsSameAs(variable.Key) && TypeFunctions.GetTypeVariables(pair.NewPair.Parameter(2)).Count() == 0)
            {
                pairs.Remove(pair);
            }
        }
    }

    private void ReplaceExplicitTypes(List<TypeOrderPair> orderPairs)
    {
        foreach (TypeOrderPair orderPair in orderPairs) orderPair.NewPair = ReplaceExplicitTypeInExpression(orderPair.NewPair);
    }
    /// <summary>
    /// Rebuilds an expression bottom-up, replacing each subexpression TypeVariableProvider deems
    /// explicit by zeroOrder. A node is rebuilt only when some child changed; otherwise the same
    /// instance is kept. The node is tested last, so an expression that is explicit as a whole
    /// becomes a single zeroOrder.
    /// </summary>
    private MathInfo ReplaceExplicitTypeInExpression(MathInfo expr)
    {
        if (expr.ParameterCount > 0)
        {
            var parameters = new List<MathInfo>();
            var replacedExpr = false;

            foreach (var parameter in expr)
            {
                MathInfo replacedParam = ReplaceExplicitTypeInExpression(parameter);
                
                if (!replacedParam.IsSameAs(parameter)) replacedExpr = true;
                parameters.Add(replacedParam);
            }

            expr = replacedExpr ? expr.ReplaceParameterAndType(parameters, expr.ExpressionType, null) : expr;
        }

        return !TypeVariableProvider.IsExplicitType(expr) ? expr : zeroOrder;
       
    }
     /// <summary>
     /// For each .V, .U or .R variable on a left side, finds the smallest explicit order among its
     /// right sides and returns the pairs above that minimum. Example: v ≤ a→b (order 1) and v ≤
     /// a→(b→c) (order 2) give minimum 1, so only the second pair is returned. Pairs at the
     /// minimum, ties included, are kept.
     /// </summary>
     private IEnumerable<TypeOrderPair> GetExplicitInconsistencies(List<TypeOrderPair> orderPairs)
     {
        var minimumExplicitOrders = new Dictionary<MathInfo, int>();

        foreach (TypeOrderPair orderPair in orderPairs)
        {
            (MathInfo? explicitVariable,int ExplicitOrder) = GetExplicitOrder(orderPair);

            if (explicitVariable != null)
            {
                if (!minimumExplicitOrders.ContainsKey(explicitVariable))
                {
                    minimumExplicitOrders.Add(explicitVariable,ExplicitOrder);
                    
                    continue;
                }
               
                int minimumOrder = minimumExplicitOrders[explicitVariable];
                if (ExplicitOrder < minimumOrder) minimumExplicitOrders[explicitVariable] = ExplicitOrder;
            }
        }

        // Materialised with ToList so the caller can remove from orderPairs while walking the
        // result.
        return orderPairs.Where((item) => IsGreaterThanMiniumum(item,minimumExplicitOrders)).ToList();
     }
     private bool IsGreaterThanMiniumum(TypeOrderPair pair, Dictionary<MathInfo,int> minimumExplicitOrders)
     {
         (MathInfo? explicitVariable, int explicitOrder) = GetExplicitOrder(pair);

         return (explicitVariable != null && minimumExplicitOrders.ContainsKey(explicitVariable) && explicitOrder > minimumExplicitOrders[explicitVariable]);
     }
     /// <summary>
     /// Yields the left side and the right side's order when the left side is a .V, .U or .R
     /// variable and the right side has an explicit order; otherwise (null, 0), which callers skip
     /// through the null check.
     /// </summary>
     private Tuple<MathInfo?,int> GetExplicitOrder(TypeOrderPair pair)
     {
        MathInfo lhs = pair.NewPair.Parameter(1);
        MathInfo rhs = pair.NewPair.Parameter(2);
        
        if (IsVariable(lhs))
        {
            int rhsOrderCount = GetMinimumExplicitOrder(rhs);
            
            if (rhsOrderCount >= 0) return new Tuple<MathInfo?,int>(lhs,rhsOrderCount);
        }
        
        return new Tuple<MathInfo?, int>(null, 0);
     }
     /// <summary>
     /// Counts To arrows of exactly two parameters chained through the second parameter: To(a,
     /// To(b, c)) gives 2. With no arrow, a .G variable counts as order 0, and anything else gives
     /// -1, meaning no explicit order.
     /// </summary>
     private int GetMinimumExplicitOrder(MathInfo typeExpr)
     {
        int order = 0;
         MathInfo remainingExpr = typeExpr;
         
         while (remainingExpr.NameID == NamesTypes.To && remainingExpr.ParameterCount == 2)
         {
             remainingExpr = remainingExpr.Parameter(2);
             order++;
         }
         
         if (order > 0) return order;
         
         if (TypeVariableProvider.IsDotGVariable(typeExpr)) return 0;
         
         return -1;
     }
     /// <summary>
     /// .G variables are not accepted here; they count only as order-0 right sides in
     /// GetMinimumExplicitOrder.
     /// </summary>
     private bool IsVariable(MathInfo typeExpr)
     {
        if (TypeVariableProvider.IsDotVVariable(typeExpr)) return true;
        if (TypeVariableProvider.IsDotUVariable(typeExpr)) return true;
        if (TypeVariableProvider.IsDotRVariable(typeExpr)) return true;
        
        return false;
     }

    /// <summary>
    /// Greedy loop. It takes the first inconsistent pair not yet given up on and collects candidate
    /// variables around it. It accepts them if turning them into TypeObject lowers the
    /// inconsistent-pair count. On acceptance, pairs is replaced in place by the rewritten copies.
    /// On failure, the pair's symbolic key is recorded so later rounds skip it.
    /// </summary>
    private void SetObjectOrderVariables(List<TypeOrderPair> pairs, ITypeComparer typeComparer)
    {
        int         loopCounter   = 0;
        // Keyed by the symbolic form of the original pair, because GetInconsistentPairs hands back
        // fresh TypeOrderPair copies each round.
        HashSet<MathInfo> invalidPairs = [];

        List<TypeOrderPair> inconsistentPairs = GetInconsistentPairs(pairs, typeComparer);
        
        TypeOrderPair? currentPair = inconsistentPairs.FirstOrDefault();
        
        while (currentPair != null)
        {
            loopCounter++;
            
            HashSet<MathInfo> allObjOrder               = BuildObjectOrderCandidates(currentPair, pairs);
            List<TypeOrderPair>        updPairs                 = GetUpdatedPairs(allObjOrder, pairs);
            var                 updInconsistentPairs     = GetInconsistentPairs(updPairs, typeComparer);

            // With no candidates, GetUpdatedPairs only copies the pairs, so the count cannot drop
            // and the pair is given up on.
            if (updInconsistentPairs.Count < inconsistentPairs.Count)
            {
                if (allObjOrder.Count == 1)
                {
                    pairs.Clear();
                    pairs.AddRange(updPairs);
                    
                    objectOrderVariables.Add(allObjOrder.First());
                }
                else if (allObjOrder.Count > 1)
                {
                    // The reduced set still reaches a count no higher than
                    // updInconsistentPairs.Count, so the accepted round still lowers the count.
                    HashSet<MathInfo> minObjOrder = FindMinimumSetOfObjectOrderVariables(allObjOrder, pairs, updInconsistentPairs.Count, typeComparer);

                    updPairs = GetUpdatedPairs(minObjOrder, pairs);
                    
                    pairs.Clear();
                    pairs.AddRange(updPairs);
                    
                    foreach (MathInfo objOrder in minObjOrder) objectOrderVariables.Add(objOrder);
                }
            }
            else
            {
                invalidPairs.Add(currentPair.OriginalPair.ToSym(typeComparer));
            }

            inconsistentPairs = GetInconsistentPairs(pairs, typeComparer);
            
            currentPair = inconsistentPairs.FirstOrDefault(nxtPair => !invalidPairs.Contains(nxtPair.OriginalPair.ToSym(typeComparer)));
        }
    }
    /// <summary>
    /// Tries to drop each candidate in turn, putting it back if the inconsistent count would rise
    /// above inconsistencyCount, and recurses while the set shrinks. Example: in {a, b, c} where
    /// only a matters, b and c are dropped in the first pass, the second pass changes nothing, and
    /// {a} is returned.
    /// </summary>
    private HashSet<MathInfo> FindMinimumSetOfObjectOrderVariables(HashSet<MathInfo> allObjectOrder, List<TypeOrderPair> pairs, int inconsistencyCount, ITypeComparer typeComparer)
    {
        var reducedObjectOrder = new HashSet<MathInfo>(allObjectOrder);
        
        foreach (MathInfo objOrder in allObjectOrder)
        {
            reducedObjectOrder.Remove(objOrder);
            
            var updatedPairs = GetUpdatedPairs(reducedObjectOrder, pairs);
            
            if (GetInconsistentPairs(updatedPairs, typeComparer).Count > inconsistencyCount) reducedObjectOrder.Add(objOrder);
        }

        return reducedObjectOrder.Count < allObjectOrder.Count ? 
                        FindMinimumSetOfObjectOrderVariables(reducedObjectOrder, pairs, inconsistencyCount, typeComparer) : allObjectOrder;
    }
    
    /// <summary>
    /// Works on copies, so the caller's list keeps its NewPair values; each copy recomputes
    /// IsSameOrder from its original pair. After each variable is replaced by TypeObject, pairs
    /// with a bare Object right side are dropped before the next variable is applied.
    /// </summary>
    private List<TypeOrderPair> GetUpdatedPairs(HashSet<MathInfo> allObjectOrder, List<TypeOrderPair> pairs)
    {
        var updatedPairs = new List<TypeOrderPair>();
        
        foreach (var pair in pairs) updatedPairs.Add(new TypeOrderPair(pair.OriginalPair, pair.NewPair));
        
        foreach (MathInfo objOrder in allObjectOrder)
        {
            foreach (TypeOrderPair updatedPair in updatedPairs)
            {
                updatedPair.NewPair = updatedPair.NewPair.ReplaceMatching(objOrder, Predefined.TypeObject);
            }

            DiscardRHSObjectPairs(updatedPairs);
        }

        return updatedPairs;
    }

    /// <summary>
    /// Breadth-first walk from the variables of the pair's original types. A variable found on one
    /// side of any pair links to every variable on the other side; if it is on both sides, the left
    /// side wins and the right side's variables are followed. Of all variables reached, only those
    /// with an ObjectOrderCount of at least 2 are kept.
    /// </summary>
    private HashSet<MathInfo> BuildObjectOrderCandidates(TypeOrderPair pair, IEnumerable<TypeOrderPair> pairs)
    {
        var resultCount     = new Dictionary<MathInfo,int>();
        var newObjects      = new HashSet<MathInfo>();
        var doneObjects     = new HashSet<MathInfo>();
        // A variable may be queued more than once; doneObjects stops it from being expanded twice.
        var todoQue         = new Queue<MathInfo>();

        foreach (MathInfo variable in new HashSet<MathInfo>(GetTypeVariables(pair.OriginalPair)))
        {
            if (newObjects.Add(variable)) todoQue.Enqueue(variable);
        }

        while (todoQue.Count > 0)
        {
            MathInfo currentVariable = todoQue.Dequeue();

            if (!doneObjects.Contains(currentVariable))
            {
                foreach (TypeOrderPair tpPair in pairs)
                {
                    foreach (MathInfo? typeVar in GetLinkedVariables(tpPair.NewPair, currentVariable))
                    {
                        if (typeVar != null && !doneObjects.Contains(typeVar))
                        {
                            todoQue.Enqueue(typeVar);
                            newObjects.Add(typeVar);
                        }
                    }
                }

                doneObjects.Add(currentVariable);
            }
        }

        foreach (MathInfo candidate in newObjects)
        {
            resultCount.Add(candidate,ObjectOrderCount(candidate, pairs));
        }

        newObjects.RemoveWhere((item) => !resultCount.ContainsKey(item) || resultCount[item] < 2);
        
        return newObjects;
    } 
    /// <summary>
    /// Counts pairs whose right side contains the variable, for .V variables only; others score 0.
    /// If the variable sits on a left side whose right side is something else, that right side must
    /// itself score above 0, or the result is 0 at once. Example: with only T1 ≤ v and T2 ≤ v, v
    /// scores 2; adding v ≤ T3, where T3 is not a .V variable, gives 0.
    /// </summary>
    private int ObjectOrderCount(MathInfo typeVariable, IEnumerable<TypeOrderPair> pairs, List<MathInfo>? usedTypeVariables = null)
    {
        if (!TypeVariableProvider.IsDotVVariable(typeVariable)) return 0;

        var count = 0;
        
        foreach (var pair in pairs)
        {
            MathInfo leftHandSide  = pair.NewPair.Parameter(1);
            MathInfo rightHandSide = pair.NewPair.Parameter(2);

            if (rightHandSide.Contains(typeVariable)) count++;
            
            if (!typeVariable.IsSameAs(rightHandSide) && leftHandSide.Contains(typeVariable))
            {
                // usedTypeVariables is shared down the recursion, so returning to an already
                // walked variable ends with 0 instead of looping.
                if (usedTypeVariables != null && usedTypeVariables.Contains(rightHandSide)) return 0;
                
                usedTypeVariables ??= [];
                usedTypeVariables.Add(typeVariable);
                
                if (ObjectOrderCount(rightHandSide, pairs, usedTypeVariables) <= 0) return 0;
            }
        }

        return count;
    }

    /// <summary>
    /// Left type's variables come first, then the right type's; duplicates may occur, and the
    /// caller dedupes them through a HashSet.
    /// </summary>
    private IEnumerable<MathInfo> GetTypeVariables(TermPair originalPair)
    {
        foreach (MathInfo typeVariable in TypeFunctions.GetTypeVariables(originalPair.LHSType.UniqueType)) yield return typeVariable;
        foreach (MathInfo typeVariable in TypeFunctions.GetTypeVariables(originalPair.RHSType.UniqueType)) yield return typeVariable;
    }
    private IEnumerable<MathInfo> GetLinkedVariables(MathInfo pair, MathInfo typeVar)
    {
        MathInfo leftHandSide  = pair.Parameter(1);
        MathInfo rightHandSide = pair.Parameter(2);

        if (leftHandSide.Contains(typeVar))
        {
            foreach (MathInfo variable in TypeFunctions.GetTypeVariables(rightHandSide)) yield return variable;
        }
        else if (rightHandSide.Contains(typeVar))
        {
            foreach (MathInfo variable in TypeFunctions.GetTypeVariables(leftHandSide)) yield return variable;
        }
    }

    /// <summary>
    /// Returns an empty list when every pair has equal map order on both sides or contains a
    /// function. Otherwise it works on copies, removes variables by substitution, and reports
    /// leftover pairs that the comparer rejects and that contain no function. The returned objects
    /// are copies whose OriginalPair is still the caller's TermPair.
    /// </summary>
    private List<TypeOrderPair> GetInconsistentPairs(List<TypeOrderPair> orderPairs, ITypeComparer typeComparer)
    {
        var result     = new List<TypeOrderPair>();
        var useSubSets = false;

        foreach (TypeOrderPair orderPair in orderPairs)
        {
            if (!SameOrder(orderPair.NewPair) && !ContainsFunction(orderPair.NewPair))
            {
                useSubSets = true;
                break;
            }
        }

        if (useSubSets)
        {
            // Rounds run in a fixed order: zero-marker bindings, then variable-to-variable, then
            // general bindings. Each round removes the pair it uses and any pair whose sides
            // became identical.
            List<TypeOrderPair> tempPairs = MakeNoneSubstitutions(orderPairs);

            MakeVariableSubstitutions(tempPairs);
            MakeAllSubstitutions(tempPairs, typeComparer);
            
            foreach (TypeOrderPair nxtPair in tempPairs)
            {
                if (!IsConsistent(nxtPair.NewPair.Parameter(1), nxtPair.NewPair.Parameter(2), typeComparer) && !ContainsFunction(nxtPair.NewPair)) result.Add(nxtPair);
            }
        }
          
        return result;
        
    }
    private bool ContainsFunction(MathInfo expr)
    {
        if (expr.IsFunction) return true;

        foreach (MathInfo param in expr.Parameters) if (ContainsFunction(param)) return true;
        
        return false;
    }
    /// <summary>
    /// Uses the current NewPair sides, unlike TypeOrderPair.IsSameOrder, which is fixed from the
    /// original types at construction.
    /// </summary>
    private bool SameOrder(MathInfo nxtPair)
    {
        MathInfo rhsType = nxtPair.Parameter(2);
        MathInfo lhsType = nxtPair.Parameter(1);
        int rhsOrder = TypeFunctions.CalculateMapOrder(lhsType);
        int lhsOrder = TypeFunctions.CalculateMapOrder(rhsType);
            
        return rhsOrder == lhsOrder;
    }
    
    private void MakeAllSubstitutions(List<TypeOrderPair> pairs, ITypeComparer typeComparer)
    {
        // Each round removes the pair it substitutes from, so the list shrinks on every pass and
        // the loop ends once no binding is found.
        while (true)
        {
            Tuple<MathInfo, MathInfo>? allSubstitution = GetAllSubstitution(pairs, typeComparer);

            if (allSubstitution == null) break;
                
            foreach (TypeOrderPair pair in pairs)
                pair.NewPair = pair.NewPair.ReplaceMatching(allSubstitution.Item1, allSubstitution.Item2);

            // The index is not advanced after a removal, so the item that moves into slot i is
            // still checked.
            for (var i = 0; i < pairs.Count;)
            {
                TypeOrderPair pair = pairs[i];
                    
                if (IsRemovable(pair.NewPair)) pairs.RemoveAt(i); else i++;
            }
        }           
    }
    /// <summary>
    /// Picks, with same-order pairs first, a pair v ≤ e or e ≤ v where v also occurs in another
    /// pair and the comparer does not rule the pair out. It removes that pair and returns (v, e).
    /// IsInMultiplePairs counts the pair itself, so a second occurrence elsewhere is required.
    /// </summary>
    private Tuple<MathInfo,MathInfo>? GetAllSubstitution(List<TypeOrderPair> tempPairs, ITypeComparer typeComparer)
    {
        Tuple<MathInfo, MathInfo>? result = null;
        
        foreach (TypeOrderPair typeOrderPair in OrderedPairs(tempPairs))
        {
            foreach(MathInfo typeVariable in TypeFunctions.GetTypeVariables(typeOrderPair.NewPair))
            {
                if (IsInMultiplePairs(typeVariable, tempPairs))
                {
                    MathInfo lhsExpr = typeOrderPair.NewPair.Parameter(1);
                    MathInfo rhsExpr = typeOrderPair.NewPair.Parameter(2);
                
                    if (lhsExpr.IsSameAs(typeVariable) && IsConsistent(lhsExpr, rhsExpr, typeComparer))
                    {
                        // Both loops are left right after this removal, so the lazy OrderedPairs
                        // sequence over tempPairs is not advanced once the list has changed.
                        tempPairs.Remove(typeOrderPair);
                        result = new Tuple<MathInfo, MathInfo>(typeVariable, rhsExpr);
                        break;
                    }
                    else if (rhsExpr.IsSameAs(typeVariable) && IsConsistent(lhsExpr, rhsExpr, typeComparer))
                    {
                        tempPairs.Remove(typeOrderPair);
                        result = new Tuple<MathInfo, MathInfo>(typeVariable, lhsExpr);
                        break;
                    }
                }
            }

            if (result != null) break;
        }
        
        return result;
    }
    private void MakeVariableSubstitutions(List<TypeOrderPair> pairs)
    {
        while (true)
        {
            Tuple<MathInfo, MathInfo>? variableSubstitution = GetVariableSubstitution(pairs);

            if (variableSubstitution == null) break;
                
            foreach (TypeOrderPair pair in pairs)
                pair.NewPair = pair.NewPair.ReplaceMatching(variableSubstitution.Item1, variableSubstitution.Item2);

            for (var i = 0; i < pairs.Count;)
            {
                TypeOrderPair pair = pairs[i];
                
                if (IsRemovable(pair.NewPair)) pairs.RemoveAt(i); else i++;
            }
        }           
    }
    /// <summary>
    /// Returns the first pair, same-order ones first, with a bare type variable on each side, after
    /// removing it from the list. The caller then renames the left variable to the right one
    /// everywhere: v ≤ w turns every v into w.
    /// </summary>
    private Tuple<MathInfo,MathInfo>? GetVariableSubstitution(List<TypeOrderPair> tempPairs)
    {
        Tuple<MathInfo, MathInfo>? result = null;
        
        foreach (TypeOrderPair typeOrderPair in OrderedPairs(tempPairs))
        {
            MathInfo lhsExpr = typeOrderPair.NewPair.Parameter(1);
            MathInfo rhsExpr = typeOrderPair.NewPair.Parameter(2);
                
            if (lhsExpr.IsTypeVariable && rhsExpr.IsTypeVariable) 
            {
                tempPairs.Remove(typeOrderPair);
                result = new Tuple<MathInfo, MathInfo>(lhsExpr, rhsExpr);
                break;
            }
        }
        
        return result;
    }
    
    
    /// <summary>
    /// Copies the pairs, then repeatedly takes a pair that binds a bare variable to zeroOrder and
    /// replaces that variable by zeroOrder everywhere, so variables tied to explicit types become
    /// explicit too. The copies are returned, and the caller's pairs keep their NewPair values.
    /// </summary>
    private List<TypeOrderPair> MakeNoneSubstitutions(List<TypeOrderPair> pairs)
    {
        var result = new List<TypeOrderPair>();

        foreach (var pair in pairs) result.Add(new TypeOrderPair(pair.OriginalPair, pair.NewPair));
        
        while (true)
        {
            Tuple<MathInfo, MathInfo>? noneSubstitution = GetNoneSubstitution(result);

            if (noneSubstitution == null) break;
                
            foreach (TypeOrderPair pair in result)
                pair.NewPair = pair.NewPair.ReplaceMatching(noneSubstitution.Item1, noneSubstitution.Item2);

            for (var i = 0; i < result.Count;)
            {
                TypeOrderPair pair = result[i];
                
                if (IsRemovable(pair.NewPair)) result.RemoveAt(i); else i++;
            }
        }           
       
        return result;
    }
    /// <summary>
    /// A pair whose sides became the same after substitution carries no constraint and is dropped.
    /// </summary>
    private bool IsRemovable(MathInfo newPair)
    {
        MathInfo rhsExpr = newPair.Parameter(2);
        MathInfo lhsExpr = newPair.Parameter(1);
        
        return lhsExpr.IsSameAs(rhsExpr);
    }
    /// <summary>
    /// Either orientation is accepted, and the variable is always returned first so it is the one
    /// replaced.
    /// </summary>
    private Tuple<MathInfo,MathInfo>? GetNoneSubstitution(List<TypeOrderPair> tempPairs)
    {
        Tuple<MathInfo, MathInfo>? result = null;
        
        foreach (TypeOrderPair typeOrderPair in OrderedPairs(tempPairs))
        {
            MathInfo lhsExpr = typeOrderPair.NewPair.Parameter(1);
            MathInfo rhsExpr = typeOrderPair.NewPair.Parameter(2);
                
            if (lhsExpr.IsTypeVariable && rhsExpr.IsSameAs(zeroOrder))
            {
                tempPairs.Remove(typeOrderPair);
                result = new Tuple<MathInfo, MathInfo>(lhsExpr, rhsExpr);
                break;
            }
            else if (rhsExpr.IsTypeVariable && lhsExpr.IsSameAs(zeroOrder))
            {
                tempPairs.Remove(typeOrderPair);
                result = new Tuple<MathInfo,MathInfo>(rhsExpr, lhsExpr);
                break;
            }
        }
        
        return result;
    }
    /// <summary>
    /// Yields pairs whose original sides share map order first, then the rest, each group in list
    /// order. It reads the live list lazily, which is why callers stop enumerating right after
    /// removing from it.
    /// </summary>
    private IEnumerable<TypeOrderPair> OrderedPairs(List<TypeOrderPair> pairs)
    {
        foreach (TypeOrderPair typeOrderPair in pairs) if (typeOrderPair.IsSameOrder) yield return typeOrderPair;
        foreach (TypeOrderPair typeOrderPair in pairs) if (!typeOrderPair.IsSameOrder) yield return typeOrderPair;
    }

    /// <summary>
    /// Unknown counts as consistent: only a definite No from the comparer marks a pair
    /// inconsistent.
    /// </summary>
    private bool IsConsistent(MathInfo lhsExpr, MathInfo rhsExpr, ITypeComparer typeComparer) => typeComparer.IsSubTypeTri(lhsExpr, rhsExpr) != TriState.No;
    /// <summary>
    /// Returns as soon as a second pair containing the variable is found.
    /// </summary>
    private bool IsInMultiplePairs(MathInfo typeVariable, List<TypeOrderPair> tempPairs)
    {
        var count = 0;
        
        foreach (TypeOrderPair tempPair in tempPairs) 
        {
            if (tempPair.NewPair.Contains(typeVariable)) count++;

            if (count > 1) return true;
        }
        
        return false;
        
    }
    
    /// <summary>
    /// Couples an original TermPair with its working symbolic form. Substitutions overwrite
    /// NewPair, while OriginalPair is what callers keep as the result.
    /// </summary>
    private class TypeOrderPair
    {

        public TypeOrderPair(TermPair originalPair, ITypeComparer typeComparer)
        {
            OriginalPair = originalPair;
            NewPair      = originalPair.ToSym(typeComparer);

            IsSameOrder = GetSameOrder();
        }
        /// <summary>
        /// Copies a pair by sharing the NewPair reference instead of rebuilding it from the
        /// TermPair; IsSameOrder is still recomputed from the original types.
        /// </summary>
        public TypeOrderPair(TermPair originalPair, MathInfo newPair)
        {
            OriginalPair = originalPair;
            NewPair = newPair;

            IsSameOrder = GetSameOrder();
        }

        /// <summary>
        /// Compares map order of the original pair's unique types, so the value stays fixed however
        /// NewPair is rewritten later.
        /// </summary>
        private bool GetSameOrder()
        {
            MathInfo rhsType = OriginalPair.RHSType.UniqueType;
            MathInfo lhsType = OriginalPair.LHSType.UniqueType;
            
            int rhsOrder = TypeFunctions.CalculateMapOrder(lhsType);
            int lhsOrder = TypeFunctions.CalculateMapOrder(rhsType);
            
            return rhsOrder == lhsOrder;
        }

        public override string ToString()
        {
            return "TypeOrderPair - " + NewPair;
        }

        internal TermPair  OriginalPair;
        /// <summary>
        /// Rewritten by explicit-type collapsing and by each substitution; position 1 is the left
        /// side and position 2 the right side.
        /// </summary>
        internal MathInfo  NewPair;
        internal bool      IsSameOrder;
    }
}
