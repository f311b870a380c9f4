/*
 * Narrows the candidate types of a set of type variables and records the chosen settings in
 * Solution. The first constructor seeds Solution with intersection and union expressions found in
 * the given settings. It also turns qualifying term pairs into Subtype(lhs, rhs) expressions, then
 * prunes variables with no instances and subtype expressions that no instance pairing can satisfy.
 * The second constructor derives a child from a parent for one chosen instance. It narrows each
 * variable's instances, repeatedly filters them against the subtype expressions, and turns the
 * survivors into explicit settings. When nothing is inconsistent, it substitutes settings into
 * each other and evaluates the seeded intersections and unions. Variables left without a valid
 * setting are collected in InconsistentTypeVariables, whose size is Inconsistencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    internal class TypePartialSolution
    {
        private readonly ITypeComparer typeComparer;
        /// <summary>
        /// This solution's view of the variables and their candidate instances; every pruning step
        /// in this class reads or narrows it.
        /// </summary>
        private readonly TypeVariableSet typeVariableSet;

        /// <summary>
        /// Variables or locations found to have no valid setting. Because it is a set, marking the
        /// same variable twice counts once.
        /// </summary>
        internal HashSet<MathInfo> InconsistentTypeVariables = new HashSet<MathInfo>();
        /// <summary>
        /// RefineGenericTermPairs stops testing further variables in a loop once this count exceeds
        /// 10.
        /// </summary>
        internal int Inconsistencies { get { return InconsistentTypeVariables.Count; } }

        /// <summary>
        /// Subtype(lhs, rhs) expressions, one per qualifying term pair. Parameter(1) is the lhs,
        /// which HasValidInstances passes first to IsSubTypeTri.
        /// </summary>
        internal readonly HashSet<MathInfo> SubtypeExpressions = new HashSet<MathInfo>();
        /// <summary>
        /// Maps each solved type variable to its setting. It also holds each seeded
        /// TypeIntersection or TypeUnion expression, which starts out mapped to itself.
        /// </summary>
        internal readonly Dictionary<MathInfo, MathInfo> Solution = new Dictionary<MathInfo, MathInfo>();

        internal TypePartialSolution(TypeVariableSet typeVariableSet, IEnumerable<MathInfo> settings, TermPairs pairsList, ITypeComparer typeComparer)
        {
            this.typeComparer = typeComparer;
            this.typeVariableSet = typeVariableSet;

            // Intersections and unions nested anywhere in the settings become placeholder Solution
            // entries, which EvaluateTypeIntersectionsAndUnions resolves later.
            foreach (MathInfo setting in settings)
            {
                AddIntersections(setting);
                AddUnions(setting);
            }

            foreach (TermPair pair in pairsList.Pairs)
            {
                // Pairs the variable set has already rejected are not turned into subtype
                // expressions.
                if (typeVariableSet.InvalidTermPairs.Contains(pair))
                    continue;
                MathInfo lhsType = pair.LHSType.UniqueType;
                MathInfo rhsType = pair.RHSType.UniqueType;
                // Only the first type variable of each side is looked at. The right side is tried
                // only when the left side has none or its first variable is not included. Either
                // way, the expression keeps both sides in their original order.
                MathInfo typeVariable = TypeFunctions.GetTypeVariables(lhsType).FirstOrDefault();
                if (typeVariable != null && typeVariableSet.IncludedVariables.Contains(typeVariable))
                {
                    // This creates a collection of subtype expressions. 
                    // These are used to refine the typeVariable collections.
                    MathInfo subtypeExpr = new MathInfo(NamesCore.Subtype,
                        MathCommon.GetParameters(lhsType, rhsType), null, Predefined.TypeType, typeComparer);
                    SubtypeExpressions.Add(subtypeExpr);
                }
                else
                {
                    typeVariable = TypeFunctions.GetTypeVariables(rhsType).FirstOrDefault();
                    if (typeVariable != null && typeVariableSet.IncludedVariables.Contains(typeVariable))
                    {
                        // This creates a collection of subtype expressions. 
                        // These are used to refine the typeVariable collections.
                        MathInfo subtypeExpr = new MathInfo(NamesCore.Subtype,
                            MathCommon.GetParameters(lhsType, rhsType), null, Predefined.TypeType, typeComparer);
                        SubtypeExpressions.Add(subtypeExpr);
                    }
                }
            }
            // Order matters here. Variables with no instances are dropped first. Subtype
            // expressions are then kept only if HasValidInstances finds some instance pairing that
            // is not a definite No.
            EliminateZeroInstanceVariables();
            EliminateInvalidPairs();
        }

        internal TypePartialSolution(TypePartialSolution parentSolution, MathInfo instance)
        {
            this.typeComparer = parentSolution.typeComparer;
            // The child works on its own TypeVariableSet built from the parent's, and all
            // narrowing below goes into that set.
            this.typeVariableSet = new TypeVariableSet(parentSolution.typeVariableSet);

            // Add in all the solutions that have been reached
            foreach (KeyValuePair<MathInfo, MathInfo> nextSetting in parentSolution.Solution)
                Solution.Add(nextSetting.Key, nextSetting.Value);

            // A new set holding the parent's elements, so removing an expression from one set does
            // not remove it from the other.
            this.SubtypeExpressions = new HashSet<MathInfo>(parentSolution.SubtypeExpressions);
            foreach (MathInfo nextKey in parentSolution.typeVariableSet.TypeVariableList)
            {
                // Only variables the parent still has instances for are carried over.
                // AllowedInstances gives the subset of those instances that is compatible with the
                // chosen instance.
                if (parentSolution.typeVariableSet.GetInstances(nextKey).Count > 0)
                {
                    HashSet<MathInfo> allowedInstances = parentSolution.typeVariableSet.AllowedInstances(nextKey, instance, typeComparer);
                    // A Location with two parameters is stored under its first parameter. This
                    // merges a location's instances with those of the variable it names.
                    MathInfo includedKey = GetIncludedVariable(nextKey);
                    // If the key already has instances, only those in both sets survive. For
                    // example, existing {Integer, Real, String} with allowed {String, Boolean}
                    // leaves {String}. The set is replaced rather than edited in place.
                    if (typeVariableSet.Instances.ContainsKey(includedKey))
                    {
                        HashSet<MathInfo> mergedInstances = new HashSet<MathInfo>();
                        HashSet<MathInfo> instances = typeVariableSet.Instances[includedKey];
                        foreach (MathInfo nextInstance in allowedInstances)
                        {
                            if (instances.Contains(nextInstance))
                                mergedInstances.Add(nextInstance);
                        }
                        typeVariableSet.Instances[includedKey] = mergedInstances;
                    }
                    else
                        typeVariableSet.Instances.Add(includedKey, allowedInstances);
                }
            }

            // Filtering runs before settings are built, so BuildExplicitType sees the narrowed
            // instance sets.
            RefineGenericTermPairs();

            foreach (MathInfo nextKey in typeVariableSet.TypeVariableList)
            {
                HashSet<MathInfo> instanceList = typeVariableSet.GetInstances(nextKey);

                // Each variable's setting is pushed into the settings already in Solution before
                // it is added, so earlier settings that mention the variable get the concrete
                // type. Solution.Add requires that nextKey has no entry yet. A variable with no
                // instances left gets no setting and is marked inconsistent.
                MathInfo explicitType = BuildExplicitType(instanceList);
                if (explicitType != null)
                {
                    MakeSettingSubstitutions(nextKey, explicitType);
                    Solution.Add(nextKey, explicitType);
                }
                else
                    InconsistentTypeVariables.Add(nextKey);
            }
            // The remaining steps run only for a fully consistent child; otherwise Solution stays
            // as built above.
            if (Inconsistencies == 0)
            {
                // Substitution runs only when refinement added new variable settings. The
                // intersection and union placeholders are evaluated either way. Validate runs last
                // to catch settings that evaluated to null or the Null type.
                if (RefineIntersectionsWithTypeVariables())
                {
                    MakeSubstitutions();
                    EvaluateTypeVariables();
                }
                EvaluateTypeIntersectionsAndUnions();

                Validate();
            }

        }

        /// <summary>
        /// Iterates over a ToList snapshot so that entries can be removed from TypeVariableList
        /// during the loop.
        /// </summary>
        private void EliminateZeroInstanceVariables()
        {
            foreach (MathInfo nextKey in typeVariableSet.TypeVariableList.ToList())
            {
                if (typeVariableSet.GetInstances(nextKey).Count == 0)
                    typeVariableSet.TypeVariableList.Remove(nextKey);
            }
        }

        private void EliminateInvalidPairs()
        {
            // Uses a snapshot for the same reason: expressions are removed from the set while
            // looping.
            foreach (MathInfo nxtPair in SubtypeExpressions.ToList())
            {
                if (!CanBeValid(nxtPair))
                    SubtypeExpressions.Remove(nxtPair);
            }
        }

        /// <summary>
        /// Parameter(1) and Parameter(2) are the lhs and rhs that the constructor put into the
        /// Subtype expression. The expression counts as valid when at least one instance pairing is
        /// not a definite No.
        /// </summary>
        private bool CanBeValid(MathInfo nxtPair)
        {
            MathInfo lhsType = nxtPair.Parameter(1);
            MathInfo rhsType = nxtPair.Parameter(2);
            return HasValidInstances(lhsType, rhsType);
        }

        private void EvaluateTypeVariables()
        {

        }

        /// <summary>
        /// For each solved key, rewrites the other settings that mention it and passes the setting
        /// on to the variable set. Keys are snapshotted because settings are rewritten during the
        /// loop. Later keys see settings already rewritten by earlier ones.
        /// </summary>
        private void MakeSubstitutions()
        {
            foreach (MathInfo nextKey in Solution.Keys.ToList())
            {
                MakeSettingSubstitutions(nextKey, Solution[nextKey]);
                typeVariableSet.MakeSubstitutions(nextKey, Solution[nextKey]);
            }
        }

        private MathInfo GetIncludedVariable(MathInfo typeVariable)
        {
            if (typeVariable.NameID == NamesCore.TypeLocation && typeVariable.ParameterCount == 2)
                return typeVariable.Parameter(1);
            else
                return typeVariable;
        }

        /// <summary>
        /// Stops at the first key whose setting is null or the Null type, since one entry is enough
        /// to make Inconsistencies nonzero.
        /// </summary>
        private void Validate()
        {
            foreach (MathInfo nextKey in Solution.Keys)
            {
                MathInfo nextSetting = Solution[nextKey];
                if (nextSetting == null || nextSetting.NameID == NamesTypes.Null)
                {
                    InconsistentTypeVariables.Add(nextKey);
                    return;
                }
            }
        }

        /// <summary>
        /// One instance becomes the setting itself. Several, such as {Integer, String}, become
        /// List(Integer, String). None gives null, which the second constructor treats as
        /// inconsistent.
        /// </summary>
        private MathInfo BuildExplicitType(HashSet<MathInfo> instanceList)
        {
            if (instanceList.Count == 1)
                return instanceList.First();
            else if (instanceList.Count > 1)
                return new MathInfo(NamesCode.List, instanceList, null, Predefined.TypeType, typeComparer);
            return null;
        }

        /// <summary>
        /// This method substitutes generic type variables with other types.
        /// For example, if a result type is List&lt;T1&gt;, and T1 is assigned instances 
        /// of int and string, this method will check if any already assigned types
        /// also have T1, such as Seq&lt;TPos, TElement&gt; if TElement is assigned List&lt;T1&gt;,
        /// it would be replaced with Seq&lt;TPos, List&lt;int&gt;&gt;
        /// </summary>
        private void MakeSettingSubstitutions(MathInfo key, MathInfo setting)
        {
            // Iterates over a key snapshot so that Solution entries can be reassigned inside the
            // loop.
            foreach (MathInfo nextKey in Solution.Keys.ToList())
            {
                MathInfo nextValue = Solution[nextKey];
                // Only settings that mention key change. The replaced setting is flattened, and if
                // it now holds a Location it is rewritten through SimplifyLocations.
                if (nextValue.Contains(key))
                {
                    MathInfo newType = nextValue.ReplaceMatching(key, setting).Flatten();
                    if (newType.Contains(NamesCore.TypeLocation))
                        newType = SimplifyLocations(newType);
                    Solution[nextKey] = newType;
                }
            }
        }

        /// <summary>
        /// This method will evaluate all type variable settings that are 
        /// typed as Location&lt;,&gt; - and replace the setting type with it's
        /// location value.  For example if x = [string {A; B}] Location&lt;,&gt;
        /// the type would evaluate to list&lt;string&gt; rather than Location&lt;List&lt;string&gt;, @x&gt;
        /// </summary>
        private MathInfo SimplifyLocations(MathInfo typeExpr)
        {
            // Location(types, @x) is resolved through the location built from its second
            // parameter. A List of types maps each element through that location, and any other
            // type maps as a single value. If that single lookup gives null, the Location
            // expression is returned unchanged.
            if (typeExpr.NameID == NamesCore.TypeLocation && typeExpr.ParameterCount == 2)
            {
                MathLocation location = MathLocation.CreateFromAtExpr(typeExpr.Parameter(2));
                MathInfo typeList = typeExpr.Parameter(1);
                if (typeList.NameID == NamesCode.List)
                {
                    List<MathInfo> types = new List<MathInfo>();
                    foreach (MathInfo nextType in typeList)
                        types.Add(location.Get(nextType));
                    return new MathInfo(NamesCode.List, types, null, Predefined.TypeType, typeComparer);
                }
                else
                {
                    MathInfo locationType = location.Get(typeExpr.Parameter(1));
                    if (locationType != null)
                        return locationType;
                }
            }
            else if (typeExpr.ParameterCount > 0)
            {
                // Other expressions with parameters are rebuilt only when some parameter changed
                // by reference. Otherwise the same object is returned, which is what the
                // ReferenceEquals test in the caller's loop relies on.
                bool changed = false;
                List<MathInfo> newParams = new List<MathInfo>();
                foreach (MathInfo nextParameter in typeExpr)
                {
                    MathInfo newType = SimplifyLocations(nextParameter);
                    if (!ReferenceEquals(newType, nextParameter))
                        changed = true;
                    newParams.Add(newType);
                }
                if (changed)
                    return new MathInfo(typeExpr.NameID,
                        newParams, null, typeExpr.ExpressionType, typeComparer);

            }
            return typeExpr;
        }

        /// <summary>
        /// Splits each TypeIntersection setting into its type variable and undefined variable
        /// parts, using the current Solution. It returns true only when new settings were added
        /// through NewSettingExpr. The other path rewrites Solution but does not report a change.
        /// </summary>
        private bool RefineIntersectionsWithTypeVariables()
        {
            HashSet<TypeCategory> newTypeCategories = new HashSet<TypeCategory> {
                TypeCategory.TypeVariable, TypeCategory.UndefinedVariable };
            bool hasRefined = false;
            foreach (MathInfo nextKey in Solution.Keys.ToList())
            {
                MathInfo nextSetting = Solution[nextKey];
                if (nextSetting.NameID == NamesCore.TypeIntersection)
                {
                    SplitUnionIntersection intersectionData = 
                        new SplitUnionIntersection(nextSetting, 
                        newTypeCategories, Solution, typeComparer);
                    if (intersectionData.TypeVariables.Count > 0)
                    {
                        // When a remaining expression exists, each split-out variable that the
                        // expression does not mention is set to it. A variable it does mention is
                        // skipped, so no variable is set to an expression that contains itself.
                        if (intersectionData.NewSettingExpr != null)
                        {
                            foreach (MathInfo nextVariable 
                                in intersectionData.TypeVariables)
                            {
                                if (!intersectionData.NewSettingExpr.Contains(nextVariable))
                                {
                                    Solution.Add(nextVariable, 
                                        intersectionData.NewSettingExpr);
                                    hasRefined = true;
                                }
                            }
                        }
                        else
                        {
                            // With no remaining expression, the variables are tied together. For
                            // T1, T2 and T3 in that order, Solution gains T2 -> T1 and T3 -> T1,
                            // and the intersection's own key maps to T1.
                            Queue<MathInfo> typeVariableQueue = 
                                new Queue<MathInfo>(intersectionData.TypeVariables);
                            MathInfo typeVariable = typeVariableQueue.Dequeue();
                            while (typeVariableQueue.Count > 0)
                            {
                                MathInfo nextTypeVariable = typeVariableQueue.Dequeue();
                                Solution.Add(nextTypeVariable, typeVariable);
                            }
                            Solution[nextKey] = typeVariable;
                        }
                    }
                }
            }
            return hasRefined;
        }

        /// <summary>
        /// Only keys that are themselves intersections or unions, the placeholders from
        /// AddIntersections and AddUnions, are replaced. Each gets its evaluated result, which may
        /// be null.
        /// </summary>
        private void EvaluateTypeIntersectionsAndUnions()
        {
            foreach (MathInfo key in Solution.Keys.ToList())
            {
                if (key.NameID == NamesCore.TypeIntersection 
                    || key.NameID == NamesCore.TypeUnion)
                {
                    MathInfo typeExpr = Solution[key];
                    MathInfo evalType = EvaluateTypeIntersectionAndUnionOfLists(typeExpr);
                    Solution[key] = evalType;
                }
            }
        }

        /// <summary>
        /// Folds the deduplicated parameters with ListTypeIntersection or ListTypeUnion, chosen by
        /// typeExpr's own name. The first evaluated parameter seeds the fold, and an expression
        /// with no parameters yields null.
        /// </summary>
        private MathInfo EvaluateTypeIntersectionAndUnionOfLists(MathInfo typeExpr)
        {
            HashSet<MathInfo> paramList = new HashSet<MathInfo>(typeExpr.Parameters);

            MathInfo intersection = null;

            foreach (MathInfo paramType in paramList)
            {
                MathInfo evalType;
                if (paramType.NameID == NamesCore.TypeIntersection
                    || paramType.NameID == NamesCore.TypeUnion)
                {
                    // A nested intersection or union is evaluated first. If it comes out null, it
                    // takes part in the fold as the Null type rather than being skipped.
                    evalType = EvaluateTypeIntersectionAndUnionOfLists(paramType);
                    if (evalType == null)
                        evalType = Predefined.TypeNull;
                }
                else
                    evalType = paramType;
                

                if (intersection == null)
                    intersection = evalType;
                else 
                {
                    if (typeExpr.NameID == NamesCore.TypeIntersection)
                    {
                        // The new parameter goes first and the running result second. Once an
                        // intersection comes out null, the loop stops and null is returned, so
                        // later parameters are not evaluated.
                        intersection = TypeFunctions.ListTypeIntersection(evalType, intersection, typeComparer);
                        if (intersection == null)
                            break;
                    }
                    else
                        intersection = TypeFunctions.ListTypeUnion(evalType, intersection, typeComparer);
                }
            }

            return intersection;
        }


        /// <summary>
        /// Walks the tree and seeds Solution with each intersection that is not listed as invalid
        /// and whose first extended type variable is in TypeVariableList. It does not descend into
        /// an intersection, so an intersection nested inside another is never seeded on its own.
        /// </summary>
        private void AddIntersections(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeIntersection)
            {
                if (!typeVariableSet.InvalidSettings.Contains(typeExpr))
                {
                    MathInfo typeVariable = TypeFunctions.GetExtendedTypeVariables(typeExpr).FirstOrDefault();
                    if (typeVariable != null && typeVariableSet.TypeVariableList.Contains(typeVariable)
                        && !Solution.ContainsKey(typeExpr))
                    {
                        Solution.Add(typeExpr, typeExpr);
                    }
                }

            }
            else
            {
                foreach (MathInfo paramExpr in typeExpr.Parameters)
                    AddIntersections(paramExpr);
            }
        }

        /// <summary>
        /// Does the same walk for unions, but requires every extended type variable to be in
        /// TypeVariableList. A union with no type variables passes that test. Unions nested inside
        /// a union are not visited.
        /// </summary>
        private void AddUnions(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeUnion)
            {
                if (!Solution.ContainsKey(typeExpr)
                    && AllVariablesAreInSet(typeExpr))
                {
                    Solution.Add(typeExpr, typeExpr);
                }
            }
            else
            {
                foreach (MathInfo paramExpr in typeExpr.Parameters)
                    AddUnions(paramExpr);
            }
        }

        private bool AllVariablesAreInSet(MathInfo typeExpr)
        {
            foreach (MathInfo nextVariable in TypeFunctions.GetExtendedTypeVariables(typeExpr))
            {
                if (!typeVariableSet.TypeVariableList.Contains(nextVariable))
                    return false;
            }
            return true;
        }

        // If a term pair is changed by one of the validation methods, all term pairs
        // will be re-validated.  When a term pair is re-validated, the generic
        // types will be eliminated from the vaild sets based on the results
        // of validating that term pair.  For example if a term pair is: ["bye"] <! %T,
        // if we know that %T can only be the following type variables (as an example): { {T1 : Integer}, {T2: Real}, {T2 : String}}
        // their instances will be reduced to { T3 : String } because only string
        // type will be valid (in other words String <= % (T3)), which reduces the
        // number of possible solutions from 6 to 2 (because there are only two possible
        // solutions with T3 being eliminated (well actually it is nine and three).
        private void RefineGenericTermPairs()
        {
            // changedGenerics holds the variables narrowed in the previous pass;
            // nextChangedGenerics collects those narrowed in the current one.
            HashSet<MathInfo> changedGenerics = new HashSet<MathInfo>();
            HashSet<MathInfo> nextChangedGenerics = new HashSet<MathInfo>();

            bool firstTime = true;
            // The first pass checks every subtype expression. Each later pass rechecks only
            // expressions that mention a variable narrowed in the pass before. The loop ends after
            // a pass narrows nothing.
            while (firstTime || changedGenerics.Count > 0)
            {
                // Each pass queues the current subtype expressions. Instances are read afresh for
                // each expression, so narrowing earlier in a pass affects later expressions in the
                // same pass.
                Queue<MathInfo> unvalidatedSubtypes = new Queue<MathInfo>(SubtypeExpressions);
                while (unvalidatedSubtypes.Count > 0)
                {
                    MathInfo nxtSubtype = unvalidatedSubtypes.Dequeue();
                    if (firstTime || ShouldRefineGenericTermPair(nxtSubtype, changedGenerics))
                    {
                        MathInfo lhsType = nxtSubtype.Parameter(1);
                        MathInfo rhsType = nxtSubtype.Parameter(2);

                        // For each generic variable on the left, an instance survives if
                        // substituting it still leaves some pairing with the right side that is
                        // not a definite No. For example, instances {Integer, String} against a
                        // right side of String keep only String when the comparer answers No for
                        // Integer under String.
                        foreach (MathInfo nxtGenericType in GetExpressionGenericTypes(lhsType))
                        {
                            // Past 10 inconsistencies this loop stops. Each of the following loops
                            // also stops at its first step.
                            if (Inconsistencies > 10)
                                break;
                            HashSet<MathInfo> instances = typeVariableSet.GetInstances(nxtGenericType);
                            HashSet<MathInfo> validInstances = new HashSet<MathInfo>();
                            foreach (MathInfo nxtInstance in instances)
                            {
                                MathInfo modifiedLhs = lhsType.ReplaceMatching(nxtGenericType, nxtInstance);
                                if (HasValidInstances(modifiedLhs, rhsType))
                                    validInstances.Add(nxtInstance);
                            }
                            // If no instance survives, the variable is marked inconsistent but not
                            // narrowed. A strict reduction stores the smaller set and queues the
                            // variable for the next pass. An unchanged count does nothing.
                            if (validInstances.Count == 0)
                                InconsistentTypeVariables.Add(nxtGenericType);
                            else if (validInstances.Count < instances.Count)
                            {
                                typeVariableSet.UpdateInstances(nxtGenericType, validInstances);
                                nextChangedGenerics.Add(nxtGenericType);
                            }
                        }

                        // Applies the same filtering to generic variables on the right, keeping
                        // the left side unsubstituted.
                        foreach (MathInfo nxtGenericType in GetExpressionGenericTypes(rhsType))
                        {
                            if (Inconsistencies > 10)
                                break;
                            HashSet<MathInfo> instances = typeVariableSet.GetInstances(nxtGenericType);
                            HashSet<MathInfo> validInstances = new HashSet<MathInfo>();
                            foreach (MathInfo nxtInstance in instances)
                            {
                                MathInfo modifiedRhs = rhsType.ReplaceMatching(nxtGenericType, nxtInstance);
                                if (HasValidInstances(lhsType, modifiedRhs))
                                    validInstances.Add(nxtInstance);
                            }
                            if (validInstances.Count == 0)
                                InconsistentTypeVariables.Add(nxtGenericType);
                            else if (validInstances.Count < instances.Count)
                            {
                                typeVariableSet.UpdateInstances(nxtGenericType, validInstances);
                                nextChangedGenerics.Add(nxtGenericType);
                            }
                        }

                        // Type locations are filtered the same way, except that an instance which
                        // is itself a type variable is kept without testing.
                        foreach (MathInfo nxtTypeLoc in TypeFunctions.GetTypeLocations(lhsType))
                        {
                            if (Inconsistencies > 10)
                                break;
                            HashSet<MathInfo> instances = typeVariableSet.GetInstances(nxtTypeLoc);
                            HashSet<MathInfo> validInstances = new HashSet<MathInfo>();
                            foreach (MathInfo nxtInstance in instances)
                            {
                                if (nxtInstance.IsTypeVariable)
                                    validInstances.Add(nxtInstance);
                                else
                                {
                                    MathInfo modifiedLhs = lhsType.ReplaceMatching(nxtTypeLoc, nxtInstance);
                                    if (HasValidInstances(modifiedLhs, rhsType))
                                        validInstances.Add(nxtInstance);
                                }
                            }
                            if (validInstances.Count == 0)
                                InconsistentTypeVariables.Add(nxtTypeLoc);
                            else if (validInstances.Count < instances.Count)
                            {
                                typeVariableSet.UpdateInstances(nxtTypeLoc, validInstances);
                                nextChangedGenerics.Add(nxtTypeLoc);
                            }
                        }

                        // Filters right-side type locations, mirroring the left-side loop above.
                        foreach (MathInfo nxtTypeLoc in TypeFunctions.GetTypeLocations(rhsType))
                        {
                            if (Inconsistencies > 10)
                                break;
                            HashSet<MathInfo> instances = typeVariableSet.GetInstances(nxtTypeLoc);
                            HashSet<MathInfo> validInstances = new HashSet<MathInfo>();
                            foreach (MathInfo nxtInstance in instances)
                            {
                                if (nxtInstance.IsTypeVariable)
                                    validInstances.Add(nxtInstance);
                                else
                                {
                                    MathInfo modifiedRhs = rhsType.ReplaceMatching(nxtTypeLoc, nxtInstance);
                                    if (HasValidInstances(lhsType, modifiedRhs))
                                        validInstances.Add(nxtInstance);
                                }
                            }
                            if (validInstances.Count == 0)
                                InconsistentTypeVariables.Add(nxtTypeLoc);
                            else if (validInstances.Count < instances.Count)
                            {
                                typeVariableSet.UpdateInstances(nxtTypeLoc, validInstances);
                                nextChangedGenerics.Add(nxtTypeLoc);
                            }
                        }
                    }
                }
                // Swapping in a fresh set lets the next pass read this pass's changes while
                // recording its own.
                firstTime = false;
                changedGenerics = nextChangedGenerics;
                nextChangedGenerics = new HashSet<MathInfo>();
            }
        }

        /// <summary>
        /// True when either side contains any variable narrowed in the previous pass.
        /// </summary>
        private bool ShouldRefineGenericTermPair(MathInfo pair, HashSet<MathInfo> changedGenerics)
        {
            MathInfo lhsType = pair.Parameter(1);
            MathInfo rhsType = pair.Parameter(2);
            foreach (MathInfo nextChanged in changedGenerics)
            {
                if (lhsType.Contains(nextChanged))
                    return true;
                if (rhsType.Contains(nextChanged))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Lazily yields only the type variables whose category is GenericType.
        /// </summary>
        private IEnumerable<MathInfo> GetExpressionGenericTypes(MathInfo typeExpr)
        {
            foreach (MathInfo nxtExpr in TypeFunctions.GetTypeVariables(typeExpr))
            {
                if (DefinedType.GetVariableCategory(nxtExpr) == TypeCategory.GenericType)
                    yield return nxtExpr;
            }
        }

        /// <summary>
        /// Tries every pairing of left and right instances. Each instance is evaluated through the
        /// comparer, falling back to the raw expression when evaluation gives null. Pairings where
        /// either side is the Null type are skipped. The first pairing whose IsSubTypeTri answer is
        /// anything other than TriState.No returns true. No pairings, or all No, gives false.
        /// </summary>
        private bool HasValidInstances(MathInfo lhs, MathInfo rhs)
        {
            foreach (MathInfo nextLhs in BuildInstances(lhs))
            {
                MathInfo lhsType = typeComparer.EvaluateType(nextLhs) ?? nextLhs;
                // BuildInstances(rhs) is enumerated again for every left instance.
                foreach (MathInfo nextRhs in BuildInstances(rhs))
                {
                    MathInfo rhsType = typeComparer.EvaluateType(nextRhs) ?? nextRhs;
                    if (!lhsType.IsSameAs(Predefined.TypeNull) && !rhsType.IsSameAs(Predefined.TypeNull))
                    {
                        if (typeComparer.IsSubTypeTri(lhsType, rhsType) != TriState.No)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds all instances of an expression based on the instances of its individual variables.
        /// </summary>
        private IEnumerable<MathInfo> BuildInstances(MathInfo typeExpr)
        {
            // An expression that is itself a key in Instances yields its stored instances
            // directly.
            if (typeVariableSet.Instances.ContainsKey(typeExpr))
            {
                foreach (MathInfo nextInstance in typeVariableSet.Instances[typeExpr])
                    yield return nextInstance;
            }
            else if (TypeFunctions.GetTypeVariables(typeExpr).FirstOrDefault() != null)
            {
                // Otherwise, each Instances key found in the expression is replaced by each of its
                // instances, and the result is expanded recursively. For example, Pair(T1, T2)
                // with T1 {A, B} and T2 {C} yields Pair(A, C) and Pair(B, C), and can yield them
                // again when the T2 key is reached. If no key occurs, the expression itself is
                // yielded.
                bool foundInstance = false;
                foreach (var nextInstances in typeVariableSet.Instances)
                {
                    if (typeExpr.Contains(nextInstances.Key))
                    {
                        foreach (MathInfo nextInstance in nextInstances.Value)
                        {
                            MathInfo modifiedExpr = typeExpr.ReplaceMatching(nextInstances.Key, nextInstance);
                            foreach (MathInfo nextGenericExpr in BuildInstances(modifiedExpr))
                            {
                                yield return nextGenericExpr;
                                foundInstance = true;
                            }
                        }
                    }
                }
                if (!foundInstance)
                    yield return typeExpr;
            }
            else
                yield return typeExpr;
        }

    }
}
