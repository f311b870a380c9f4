using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    /// <summary>
    /// Grows a set of related type variables from one seed. Variables are pulled in from valid
    /// intersections and subtype pairs that touch the set, then each included variable gets its
    /// allowed instances from the condition list.
    /// </summary>
    internal class TypeVariableSet
    {
        private readonly ITypeComparer typeComparer;

        /// <summary>
        /// The set of input variable that are included in the type variable list.
        /// Includes all of the variables within the location variables.
        /// </summary>
        internal readonly HashSet<MathInfo> IncludedVariables = new HashSet<MathInfo>();

        /// <summary>
        /// Type variable list.  Includes location variables.
        /// </summary>
        internal readonly HashSet<MathInfo> TypeVariableList = new HashSet<MathInfo>();

        /// <summary>
        /// Maps from a type variable (possibly a location variable) to all of its allowed instances.
        /// </summary>
        internal Dictionary<MathInfo, HashSet<MathInfo>> Instances = new Dictionary<MathInfo, HashSet<MathInfo>>();

        internal HashSet<MathInfo> InvalidSettings = new HashSet<MathInfo>();
        internal List<TermPair> InvalidTermPairs = new List<TermPair>();

        /// <summary>
        /// Copies only the two variable sets; Instances, InvalidSettings and InvalidTermPairs start
        /// empty.
        /// </summary>
        internal TypeVariableSet(TypeVariableSet parentSet)
        {
            typeComparer = parentSet.typeComparer;
            IncludedVariables = new HashSet<MathInfo>(parentSet.IncludedVariables);
            TypeVariableList = new HashSet<MathInfo>(parentSet.TypeVariableList);
        }

        internal TypeVariableSet(MathInfo typeVariable, IEnumerable<MathInfo> settingList, IEnumerable<TermPair> originalPairs,
                         TypeConditionList conditions, ITypeComparer typeComparer)
        {
            this.typeComparer = typeComparer;
            var successfulSettings = new HashSet<MathInfo>();
            var successfulTermPairs = new HashSet<TermPair>();

            TypeVariableList.Add(typeVariable);
            foreach (var tv in TypeFunctions.GetTypeVariables(typeVariable)) 
              IncludedVariables.Add(tv);

            // Fixed-point loop that repeats while a pass added a new included variable, since a
            // larger set can bring more intersections and pairs into range.
            var changed = true;
            while (changed)
            {
                changed = false;
                foreach (var setting in settingList)
                {
                    foreach (var intersection in GetIntersections(setting))
                    {
                        // Accepted intersections are not validated again on later passes.
                        if (successfulSettings.Contains(intersection)) continue;
                        if (!InSet(intersection)) continue;
                        if (ValidIntersection(intersection, conditions))
                        {
                            var n = IncludedVariables.Count;
                            foreach (var tv in TypeFunctions.GetExtendedTypeVariables(intersection))
                                AddVariable(tv);

                            successfulSettings.Add(intersection);
                            // Another pass is forced only by growth of IncludedVariables; growth
                            // of TypeVariableList alone does not force one.
                            if (IncludedVariables.Count > n)
                                changed = true;
                            continue;
                        }
                        // The first invalid intersection marks the whole setting invalid and skips
                        // its remaining intersections.
                        InvalidSettings.Add(setting);
                        break;
                    }
                }

                // subtype/equiv pairs
                foreach (var pair in originalPairs)
                {
                    if (successfulTermPairs.Contains(pair)) continue;
                    // A pair is considered only if at least one side touches the included
                    // variables.
                    if (!InSetPairTerm(pair.LHSType.UniqueType) && !InSetPairTerm(pair.RHSType.UniqueType)) continue;
                    var subtypeExpr = BuildSubtypeExpr(pair);
                    if (ValidTermPair(subtypeExpr, conditions))
                    {
                        var n = IncludedVariables.Count;
                        foreach (var tv in TypeFunctions.GetExtendedTypeVariables(pair.LHSType.UniqueType))
                            AddVariable(tv);

                        foreach (var tv in TypeFunctions.GetExtendedTypeVariables(pair.RHSType.UniqueType))
                            AddVariable(tv);

                        successfulTermPairs.Add(pair);
                        if (IncludedVariables.Count > n)
                            changed = true;

                        continue;
                    }
                    // get rid of it - if vars change later can try it again
                    InvalidTermPairs.Add(pair);
                }
            }

            // Instances are read only after the set stops growing, so every included variable gets
            // its condition's instances.
            BuildInstances(conditions);
        }

        private MathInfo BuildSubtypeExpr(TermPair pair)
        {
            var lhsExpr = pair.LHSType.UniqueType;
            var rhsExpr = pair.RHSType.UniqueType;

            var subtypeExpr = new MathInfo(NamesCore.Subtype, MathCommon.GetParameters(lhsExpr, rhsExpr), null,
                                        Predefined.TypeType, typeComparer);
            return subtypeExpr;
        }

        /// <summary>
        /// A Maybe result counts as valid. With variables, one variable is substituted per
        /// recursion level, so every combination of instances can be tried and cost grows with the
        /// product of the instance counts. A variable with no condition is tested unsubstituted.
        /// </summary>
        private bool ValidTermPair(MathInfo subtypeExpr, TypeConditionList conditions)
        {
            if (subtypeExpr.GetTypeVariables().FirstOrDefault() == null)
            {
                return typeComparer.IsSubTypeTri(subtypeExpr.Parameter(1), subtypeExpr.Parameter(2)) != TriState.No;
            }

            // all type variables within subtypeExpr - there can be more than num variables in instances list
            // they are just excess trash in terms of subtypeExpr evaluation
            // need to check all potential results
            foreach (var tv in TypeFunctions.GetTypeVariables(subtypeExpr))
            {
                var condition = conditions.Get(tv);
                if (condition == null)
                {
                    if (typeComparer.IsSubTypeTri(subtypeExpr.Parameter(1), subtypeExpr.Parameter(2)) != TriState.No)
                        return true;
                    continue;
                }

                foreach (var instance in condition.TypeInstanceList)
                {
                    var subtypeExpr1 = subtypeExpr.ReplaceMatching(tv, instance);
                    if (ValidTermPair(subtypeExpr1, conditions))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A closed intersection is valid when it evaluates to a non-null type other than Null.
        /// Otherwise the operands' candidate lists are intersected left to right, and an empty or
        /// Null result at any step rejects. A single-operand intersection with variables is
        /// accepted without a check.
        /// </summary>
        private bool ValidIntersection(MathInfo intersection, TypeConditionList conditions)
        {
            // simple intersection with only type objects - compare these instead of a list of all the interior objects.
            if (intersection.GetTypeVariables().FirstOrDefault() == null)
            {
                var val = typeComparer.EvaluateType(intersection);
                return val != null && !val.IsSameAs(Predefined.TypeNull);
            }

            // determine list of lists using list of lists in the conditions, then do intersection between all of the lists.
            var result = ConvertToList(intersection.Parameter(1), conditions);
            for (var p = 2; p <= intersection.ParameterCount; p++)
            {
                result = TypeFunctions.ListTypeIntersection(ConvertToList(intersection.Parameter(p), conditions), result, typeComparer);
                if (result == null || result.IsSameAs(Predefined.TypeNull))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the operand unchanged when it has no candidates, the candidate itself when there
        /// is one, and otherwise a List of all candidates.
        /// </summary>
        private MathInfo ConvertToList(MathInfo intParam, TypeConditionList conditions)
        {
            var parameterList = ConvertToListParameters(intParam, conditions).ToList();
            if (parameterList.Count == 0)
                return intParam;
            if (parameterList.Count == 1)
                return parameterList[0];
            return new MathInfo(NamesCode.List, parameterList, null, Predefined.TypeType, typeComparer);
        }

        /// <summary>
        /// Only the first type variable of intParam is expanded, giving one result per instance in
        /// its condition. If it has no condition, nothing is yielded.
        /// </summary>
        private IEnumerable<MathInfo> ConvertToListParameters(MathInfo intParam, TypeConditionList conditions)
        {
            var nxtVariable = intParam.GetTypeVariables().FirstOrDefault();
            if (nxtVariable == null)
                yield break;

            var condition = conditions.Get(nxtVariable);
            if (condition == null)
                yield break;

            foreach (var targetList in condition.TypeInstanceList)
            {
                MathInfo typedList = targetList;

                // convert remaining variables to object in targetList
                foreach (var var in targetList.GetTypeVariables())    // for: List(Number,Char,locX)
                    typedList = typedList.ReplaceMatching(var, Predefined.TypeObject);

                // substitute typedList into intParam
                var result = intParam.ReplaceMatching(nxtVariable, typedList);

                // convert List(Number,Char,Object), to List(Number,Char) - be able to evaluate a location() directly
                if (result.NameID == NamesCore.TypeLocation && result.ParameterCount == 2)
                {
                    // Evaluation is attempted only for a two-parameter Location; a null result
                    // keeps the unevaluated form.
                    var v = typeComparer.EvaluateType(result);
                    if (v != null)
                        result = v;
                }
                yield return result;
            }
        }

        /// <summary>
        /// Gets all target types for the given type variable, allows for Location(type[i], atExpr) variable.
        /// </summary>
        internal HashSet<MathInfo> GetInstances(MathInfo typeVariable)
        {
            // For Location(var, at), each instance of var is projected through the path, so
            // distinct instances can collapse into one target. An unknown variable gives an empty
            // set.
            var targetTypes = new HashSet<MathInfo>();
            // typeVariable can be Location(type[i], atExpr)
            if (typeVariable.NameID == NamesCore.TypeLocation && typeVariable.ParameterCount == 2)
            {
                var var = typeVariable.Parameter(1);
                if (Instances.ContainsKey(var))
                {
                    var location = MathLocation.CreateFromAtExpr(typeVariable.Parameter(2));
                    // each list type: List((number, char), (number,char, location(...)))
                    foreach (var intList in Instances[var])
                        targetTypes.Add(location.Get(intList));
                }
            }
            else if (Instances.ContainsKey(typeVariable))
            {
                foreach (var targetType in Instances[typeVariable])
                    targetTypes.Add(targetType);
            }
            return targetTypes;
        }

        /// <summary>
        /// Substitutes all occurences of expr in Instances dictionary lists with replacement expression.
        /// Needed if extended variables are used, such as type variable x -> type variable x[1], since
        /// the instances for x are not necessarily the same for all of the x[i].
        /// </summary>
        internal void MakeSubstitutions(MathInfo expr, MathInfo replacement)
        {
            // A changed instance is removed and re-added so the set hashes its new form; a
            // replacement equal to an existing member merges with it. The ToList snapshot allows
            // changing the set inside the loop.
            foreach (var instList in Instances.Values)
            {
                foreach (var inst in instList.ToList())
                {
                    var newInst = inst.ReplaceMatching(expr, replacement);
                    if (ReferenceEquals(newInst, inst))
                        // nothing changed
                        continue;

                    instList.Remove(inst);
                    instList.Add(newInst);
                }
            }
        }

        /// <summary>
        /// Gets the subset of all possible instances for a given instance.
        /// i.e. the one complex variable involved in the test instance.
        /// </summary>
        internal HashSet<MathInfo> AllowedInstances(MathInfo typeVariable, MathInfo instance, ITypeComparer typeComparer)
        {
            // Keeps the instances that are comparable with the given one in either direction, with
            // Maybe counting as comparable. For a Location, the base variable's instances are
            // returned, not their projections.
            var instances = new HashSet<MathInfo>();
            // typeVariable can be Location(type[i], atExpr)
            if (typeVariable.NameID == NamesCore.TypeLocation && typeVariable.ParameterCount == 2)
            {
                var var = typeVariable.Parameter(1);
                if (Instances.ContainsKey(var))
                {
                    var location = MathLocation.CreateFromAtExpr(typeVariable.Parameter(2));
                    foreach (var i1 in Instances[var])
                    {
                        var extObjectVar = location.Get(i1);
                        if (typeComparer.IsSubTypeTri(instance, extObjectVar) != TriState.No ||
                            typeComparer.IsSubTypeTri(extObjectVar, instance) != TriState.No)
                            instances.Add(i1);
                    }
                }
            }
            else if (Instances.ContainsKey(typeVariable))
            {
                foreach (var i2 in Instances[typeVariable])
                {
                    if (typeComparer.IsSubTypeTri(instance, i2) != TriState.No ||
                        typeComparer.IsSubTypeTri(i2, instance) != TriState.No)
                        instances.Add(i2);
                }
            }
            return instances;
        }

        /// <summary>
        /// Yields only the outermost intersections; operands inside an intersection are not
        /// searched.
        /// </summary>
        private IEnumerable<MathInfo> GetIntersections(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeIntersection)
                yield return typeExpr;
            else
            {
                foreach (var param in typeExpr)
                    foreach (var intesctionType in GetIntersections(param))
                        yield return intesctionType;
            }
        }

        private void BuildInstances(TypeConditionList conditions)
        {
            foreach (var typeVariable in IncludedVariables)
            {
                var condition = conditions.Get(typeVariable);
                if (condition != null)
                {
                    var instances = new HashSet<MathInfo>(condition.TypeInstanceList);
                    Instances.Add(typeVariable, instances);
                }
            }
        }

        /// <summary>
        /// For Location(var, path), the base var becomes included while the full Location goes into
        /// TypeVariableList.
        /// </summary>
        private void AddVariable(MathInfo typeVariable)
        {
            TypeVariableList.Add(typeVariable);

            // substitute all location paths into type locations
            // 'typeVariable' is the complete location(...)
            // need to add (y.PATH) -> (fromWidgets.y):::(object), as is

            // A set includes 'object' only and we want to add x.PATH_1 -> (X).PATH_1:::(object)
            // because we return the entire location it will appear as (PATH_0).PATH_1 -> (X).PATH_1:::(object)
            if (typeVariable.NameID == NamesCore.TypeLocation && typeVariable.ParameterCount == 2)
                IncludedVariables.Add(typeVariable.Parameter(1));
            else
                IncludedVariables.Add(typeVariable);
        }

        protected virtual bool InSetPairTerm(MathInfo typeExpr)
        {
            if (IncludedVariables.Contains(typeExpr))
                // expr is in set
                return true;

            // list is in set if one of its parameters is in the set, a range of validity
            if (typeExpr.NameID == NamesCore.TypeIntersection || typeExpr.NameID == NamesCore.TypeUnion)
                if (typeExpr.ParameterCount > 0)
                    foreach (var param in typeExpr.Parameters)
                      if (InSetPairTerm(param))
                          return true;
            // location(x,i)
            if (typeExpr.NameID == NamesCore.TypeLocation && typeExpr.ParameterCount == 2)
                return InSetPairTerm(typeExpr.Parameter(1));

            return false;
        }

        /// <summary>
        /// Unlike InSetPairTerm, this checks TypeVariableList and accepts only union or
        /// intersection expressions.
        /// </summary>
        private bool InSet(MathInfo typeExpr)
        {
            // only Union and Intersection can result from a type settings list
            if (typeExpr.NameID == NamesCore.TypeIntersection || typeExpr.NameID == NamesCore.TypeUnion)
                foreach (var x in TypeFunctions.GetExtendedTypeVariables(typeExpr))
                    if (TypeVariableList.Contains(x))
                        return true;

            return false;
        }

        /// <summary>
        /// A direct key has its list replaced. For a Location, the base variable keeps only the
        /// instances whose projection is in newInstanceList; if the base is absent, nothing
        /// changes.
        /// </summary>
        internal void UpdateInstances(MathInfo typeVariable, HashSet<MathInfo> newInstanceList)
        {
            if (Instances.ContainsKey(typeVariable))
            {
                Instances[typeVariable] = newInstanceList;
                return;
            }
            // adjust location variable
            if (typeVariable.NameID == NamesCore.TypeLocation && typeVariable.ParameterCount == 2)
            {
                var varInstanceList = new HashSet<MathInfo>();
                var location = MathLocation.CreateFromAtExpr(typeVariable.Parameter(2));
                var var = typeVariable.Parameter(1);
                if (Instances.ContainsKey(var))
                {
                    foreach (var i in Instances[var])
                    {
                        var locInst = location.Get(i);
                        if (!newInstanceList.Contains(locInst)) continue;

                        varInstanceList.Add(i);
                    }
                    Instances[var] = varInstanceList;
                }
            }
        }

        /// <summary>
        ///  String output for debugging.
        /// </summary>
        public override string ToString()
        {
            var s = "";
            foreach (var term in TypeVariableList)
                s += (term.ToString() + ", ");
            // Drops the trailing ", ", so an empty set prints "TypeVariableSet - ".
            if (s.Length > 0)
                s = s.Substring(0, s.Length - 2);

            return "TypeVariableSet - " + s;
        }

        /// <summary>
        /// Moves Location variables whose base is included from the caller's remainingVariables
        /// into TypeVariableList. The snapshot allows removing from the set while looping.
        /// </summary>
        internal void UpdateVariableList(HashSet<MathInfo> remainingVariables)
        {
            // need to add (x.LOCATION) to the list
            foreach (var variable in remainingVariables.Where(variable => IsIncludedLocationVariable(variable)).ToList())
            {
                TypeVariableList.Add(variable);
                remainingVariables.Remove(variable);
            }
        }

        private bool IsIncludedLocationVariable(MathInfo variable)
        {
            return variable.NameID == NamesCore.TypeLocation && variable.ParameterCount == 2 &&
                   IncludedVariables.Contains(variable.Parameter(1));
        }

        /// <summary>
        /// Candidates are the non-variable instances of all variables. A candidate survives only if
        /// it is comparable with some instance of every variable that has instances.
        /// </summary>
        internal HashSet<MathInfo> TypeSetInstances()
        {
            var typeSetInstancesHash = new HashSet<MathInfo>();
            foreach (var typeVariable in TypeVariableList)
                foreach (var instance in GetInstances(typeVariable))
                    if (!instance.IsTypeVariable)
                        typeSetInstancesHash.Add(instance);

            // for setting list to be valid, need all typeVariables in list to have at least one valid target
            // type associated with it, can also substitute targetVariables for type variables
            var typeSetInstances = new HashSet<MathInfo>();
            foreach (var instance in typeSetInstancesHash)
            {
                // clean out variables with no instances (avoid falling out type settings due to no instances of null!)
                // these variables can apparently appear later and must have an instance assigned in the conditions list
                //   <or> (exists [v]) (settings v:('type variable is null):::(Type))
                var typeVariables = RemoveVariablesWithNoInstances(TypeVariableList);

                var allTrue = true;
                foreach (var typeVariable in typeVariables)
                {
                    var instances = GetInstances(typeVariable);
                    if (!ValidTypeSetInstance(instance, instances, typeComparer))
                    {
                        allTrue = false;
                        break;
                    }
                }
                if (allTrue)
                    typeSetInstances.Add(instance);
            }
            return typeSetInstances;
        }

        // remove variables that have a corresponding variable key with an instance count of 0
        // these are variables that must be something, but an instance cann't be found because
        // they are null or undefined.  For example:
        // var x;
        // 1 -> x -> null;
        // null has to have instances assigned to it, specifically none like a list!
        private HashSet<MathInfo> RemoveVariablesWithNoInstances(HashSet<MathInfo> typeVariableList)
        {
            foreach (var typeVariable in typeVariableList.ToList())  // ToList to duplicate set
            {
                var var = typeVariable;
                if (typeVariable.NameID == NamesCore.TypeLocation && typeVariable.ParameterCount == 2)
                    var = typeVariable.Parameter(1);

                if (Instances.ContainsKey(var))
                {
                    if (Instances[var].Count == 0)
                        typeVariableList.Remove(typeVariable);
                }
                else
                    typeVariableList.Remove(typeVariable);
            }
            return typeVariableList;
        }

        /// <summary>
        /// Exact membership is checked first, then comparability in either direction, with Maybe
        /// counting as valid.
        /// </summary>
        private bool ValidTypeSetInstance(MathInfo typeSetInstance, HashSet<MathInfo> instances, ITypeComparer typeComparer)
        {
            if (instances.Contains(typeSetInstance))
                return true;

            foreach (var tv in instances)
                if (typeComparer.IsSubTypeTri(typeSetInstance, tv) != TriState.No ||
                    typeComparer.IsSubTypeTri(tv, typeSetInstance) != TriState.No)
                    return true;

            return false;
        }
    }

    /// <summary>
    /// Collects every occurrence of one name. TypeDefinition prefers the inferred definition, then
    /// the first occurrence's own.
    /// </summary>
    internal class VariableTermInfo
    {
        internal int NameID;
        private InferredObjectDefinition inferredDefinition;
        public MathInfo TypeDefinition
        {
            get
            {
                if (inferredDefinition != null)
                    return inferredDefinition.TypeDefInfo;
                if (occurrences.Count > 0)
                    return occurrences.First().EffectiveTypeDefinition;

                return null;
            }
        }

        public bool IsUndefined
        {
            // The constructor always adds a term, so occurrences is never empty and First() cannot
            // throw.
            get { return occurrences.First().EffectiveTypeDefinition == null; }
        }

        public TermTypeInfo First
        {
            get { return occurrences.FirstOrDefault(); }
        }

        private readonly List<TermTypeInfo> occurrences = new List<TermTypeInfo>();

        internal VariableTermInfo(TermTypeInfo term)
        {
            NameID = term.Expr.NameID;
            occurrences.Add(term);
        }

        internal void AddOccurence(TermTypeInfo term)
        {
            occurrences.Add(term);
        }

        /// <summary>
        /// Wraps an undefined result variable once per parameter, making the last created parameter
        /// outermost. For two parameters this gives M2(p2, M1(p1, u)); zero parameters leave just
        /// u.
        /// </summary>
        private MathInfo BuildTypeDefinitionExpr(int parameterCount, TypeVariableProvider variableProvider, ITypeComparer typeComparer)
        {
            var typeDef = GetTypeDefinitionType(variableProvider);
            for (var i = 0; i < parameterCount; i++)
            {
                var pVar = variableProvider.NextTypeVariable();
                typeDef = new MathInfo(variableProvider.NextMapTypeVariableNameID(), MathCommon.GetParameters(pVar, typeDef), null,
                                       Predefined.TypeType, typeComparer);
            }
            return typeDef;
        }

        private MathInfo GetTypeDefinitionType(TypeVariableProvider variableProvider)
        {
            return variableProvider.NextUndefinedVariable();
        }

        /// <summary>
        /// Uses the largest parameter count among occurrences, so x(a) and x(a, b) share one
        /// two-parameter definition.
        /// </summary>
        public void BuildTypeDefinition(TypeVariableProvider variableProvider, ITypeComparer typeComparer)
        {
            var maxParameterCount = 0;
            foreach (var term in occurrences)
                if (term.Expr.ParameterCount > maxParameterCount)
                    maxParameterCount = term.Expr.ParameterCount;

            inferredDefinition = new InferredObjectDefinition(NameID, BuildTypeDefinitionExpr(maxParameterCount, variableProvider, typeComparer));

            foreach (var term in occurrences)
                term.SetInferredDefinition(inferredDefinition, typeComparer);
        }

        public override string ToString()
        {
            return string.Format("UndefinedTermInfo - {0}, ({1})",
                                 MathCommon.NameList.GetName(NameID), occurrences.Count);
        }
    }
}
