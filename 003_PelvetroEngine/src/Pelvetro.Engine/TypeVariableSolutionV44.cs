/*
 * Solves the type variables of one expression by turning the constraints gathered from its defined
 * terms into settings, a dictionary that maps each type variable (or TypeLocation expression) to a
 * type expression. The constructor fills a condition list, which holds possible instances per
 * variable. Build then creates the term pairs, which are subtype-style constraints between a left
 * and a right type, and runs a fixed sequence of passes over pairs, settings and conditions. Most
 * passes report whether they changed anything, call Config.Step when they did, and are followed by
 * a Config.Done check, so a step or stage limit can stop the run between any two passes. Results
 * are read back through GetData, GetSettings, EqualitySettingList and ToSymInstanceList.
 */
using static Pelvetro.Engine.MathCommon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    internal class TypeVariableSolutionV44
    {
        /// <summary>
        /// Type variables and TypeLocation expressions found in the defined types, plus every
        /// condition key that IsDotGVariable accepts. TypeVariableSets draws on this set, minus its
        /// DotV and DotU members, to choose which variables get partial solutions.
        /// </summary>
        readonly HashSet<MathInfo> variableList = new HashSet<MathInfo>();
        /// <summary>
        /// Filled by BuildMostGeneralVariableList from DotU left sides and the DotV variables
        /// chained after them. BuildBothSideEqualities consults it to pick which side of a
        /// two-sided equality becomes the setting, and it is passed to the intersection and union
        /// splitters.
        /// </summary>
        readonly HashSet<MathInfo> mostGeneralVariables = new HashSet<MathInfo>();
        /// <summary>
        /// Conditions keyed by variable, each listing the possible instances for that key. It
        /// shrinks as single-instance conditions become settings, and Build clears it at the end of
        /// a full run.
        /// </summary>
        readonly TypeConditionList conditionList = new TypeConditionList();
        readonly ITypeComparer typeComparer;
        readonly TypeVariableProvider variableProvider;
        /// <summary>
        /// The solution under construction. Many paths write it with Dictionary.Add, which throws
        /// on an existing key, so those paths may set a key only once. UpdateSetting and the
        /// indexer writes replace the values of keys that already exist.
        /// </summary>
        readonly Dictionary<MathInfo, MathInfo> settings = new Dictionary<MathInfo, MathInfo>();
        /// <summary>
        /// Taken from DefinedTerms in the constructor. BuildResultTypePairs and
        /// BuildHigherOrderExpression register newly created generic types here, so
        /// GetTypeVariableList and SetLeftoverVariablesToDefault also see them.
        /// </summary>
        readonly Dictionary<MathInfo, GenericType> genericTypes;
        /// <summary>
        /// Assigned in BuildPairs at the start of Build; the Pairs property and every pass read it,
        /// so Build has to run before any of them is used.
        /// </summary>
        TermPairs pairsList;

        public HashSet<MathInfo> MostGeneralVariables
        {
            get { return mostGeneralVariables; }
        }

        internal IEnumerable<TermPair> Pairs
        {
            get { return pairsList.Pairs; }
        }

        internal TypeInferenceConfig Config { get; private set; }

        internal MathInfo Expression { get; private set; }

        /// <summary>
        /// Only collects the conditions that have instances; pairs, variables and settings are
        /// created later by Build, which receives the same DefinedTerms.
        /// </summary>
        internal TypeVariableSolutionV44(DefinedTerms defined, TypeVariableProvider variableProvider, TypeInferenceConfig config, ITypeComparer typeComparer)
        {
            this.typeComparer = typeComparer;
            this.variableProvider = variableProvider;
            Expression = defined.Expression;
            genericTypes = defined.GenericTypes;
            Config = config;
            this.conditionList.Add(GetConditions(defined));
        }

        /// <summary>
        /// Yields conditions lazily from every defined term. Terms whose Conditions is null are
        /// skipped, and a condition with an empty instance list is dropped because it cannot supply
        /// any setting.
        /// </summary>
        private IEnumerable<TypeCondition> GetConditions(DefinedTerms defined)
        {
            foreach (var item in defined.Values)
            {
                if (item.Conditions != null)
                {
                    foreach (TypeCondition condition in item.Conditions)
                    {
                        if (condition.TypeInstanceList.Count() > 0)
                        {
                            yield return condition;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bundles the pair snapshot taken in BuildPairs with the current settings and condition
        /// list. After a Build that returns true, the condition list has already been cleared.
        /// </summary>
        internal TypeData GetData()
        {
            return new TypeData()
            {
                OriginalPairsList = this.OriginalPairsList,
                TypeVariableSettings = this.settings,
                ConditionList = conditionList,
            };
        }

        /// <summary>
        /// Runs every pass in a fixed order and returns false as soon as Config.Done reports done,
        /// either through the step budget or at one of the named TypeInferenceProcessing
        /// checkpoints (TermPairs, RefineOrder, RefineTermPairs, RefineTermPairs2,
        /// RefineTermPairs3). It returns true only after the last checkpoint, so true means every
        /// stage ran.
        /// </summary>
        internal bool Build(DefinedTerms defined)
        {
            // BuildPairs has to come first: it creates pairsList, turns one-parameter ResultType
            // conditions into pairs, and records initial equalities as settings, all of which the
            // following steps read.
            BuildPairs(defined.Values, defined.RequiredDefinedType, typeComparer);
            BuildVariableList(defined.Values);
            pairsList.RemoveUnneededTermPairs();
            // Function calls inside condition instances are evaluated before the condition-based
            // refinements that follow, so those refinements see the computed types instead of the
            // calls.
            ExecuteFunctionsInConditions();

            // Built from the pairs alone, before later passes move pairs into settings and drop
            // them, which would hide the DotU to DotV chains.
            BuildMostGeneralVariableList();

            if (Config.Done(TypeInferenceProcessing.TermPairs)) return false;

            // Conditions with exactly one instance are resolved into settings before the
            // explicit-type merging and pair simplification that follow, so those passes work on
            // the substituted pairs.
            if (RefineSingleInstanceGenericTypes()) //may need to convert multiple instances to list based on temporary defined type of expression
            {
                if (Config.Done())
                {
                    return false;
                }
            }

            if (RefineMultipleExplicit())
            {
                if (Config.Done())
                {
                    return false;
                }
            }

            if (pairsList.SimplifyTermPairs(typeComparer))
            {
                // Build records a step itself when SimplifyTermPairs reported a change here.
                Config.Step();
                if (Config.Done())
                {
                    return false;
                }
            }

            if (pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer))
            {
                if (Config.Done())
                {
                    return false;
                }
            }

            if (RefineObjectOrder())
            {
                if (Config.Done())
                {
                    return false;
                }
            }

            if (Config.Done(TypeInferenceProcessing.RefineOrder)) return false;

            // Repeats the core pair and setting passes until nothing changes, then pushes the
            // settings through settings and conditions.
            ProcessTermPairs();

            if (Config.Done())
            {
                return false;
            }

            if (Config.Done(TypeInferenceProcessing.RefineTermPairs))
            {
                return false;
            }


            // Each round evaluates only function calls whose type variables no longer appear in
            // any pair. After a round in which some call produced a value, settings are pushed
            // into the pairs and the pairs are processed again. The loop ends after a round with
            // no successful evaluation.
            while (ExecuteFunctionsInSettings())
            {
                if (Config.Done())
                {
                    return false;
                }
                MakeSubstitutionsInTermPairs();
                ProcessTermPairs();
                if (Config.Done())
                {
                    return false;
                }
            }

            // With executeAll set, every remaining call is evaluated even if its variables are
            // still in pairs. Calls that fail are replaced by TypeError.
            if (ExecuteFunctionsInSettings(true))
            {
                if (Config.Done())
                {
                    return false;
                }
                MakeSubstitutionsInTermPairs();
                ProcessTermPairs();
                if (Config.Done())
                {
                    return false;
                }
            }

            if (Config.Done(TypeInferenceProcessing.RefineTermPairs2)) return false;

            // Chooses bindings for groups of linked variables by counting inconsistencies, after
            // all direct equalities have been exhausted.
            RefinePartialSolutions();
            if (Config.Done())
            {
                return false;
            }

            if (pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer))
            {
                if (Config.Done())
                {
                    return false;
                }
            }

            if (BuildTypeVariableEqualities())
            {
                if (Config.Done())
                {
                    return false;
                }
            }

            // Every generic type with neither a condition nor a setting gets a default value,
            // which MakeSubstitutions then pushes into the settings that mention it.
            SetLeftoverVariablesToDefault();
            MakeSubstitutions();
            MakeSubstitutionInConditions();
            if (Config.Done())
            {
                return false;
            }

            
            // Remaining conditions whose key is in no setting key become settings, either the
            // single instance or a List of all instances. Anything still unset afterwards receives
            // a default in the next step.
            if (AddGenericTypesToSettings())
            {
                MakeSubstitutions();
                if (Config.Done())
                {
                    return false;
                }
            }

            if (SetLeftoverVariablesToDefault())
            {
                MakeSubstitutions();
            }

            // Resolves every union and intersection still left in the settings, then clears
            // conditions and pairs, so Pairs is empty and ToSymInstanceList returns null after a
            // full run.
            EvaluateUnionAndIntersectionInSettings();
            conditionList.Clear();
            pairsList.Clear();
            if (Config.Done(TypeInferenceProcessing.RefineTermPairs3)) return false;

            return true;
        }

        /// <summary>
        /// Runs the four passes (equalities from pairs, pair removal, setting refinement,
        /// ResultType removal) in order and repeats while any of them changed something. The loop
        /// also stops once Config.Limits.OrderSubstitutionCount reaches MaxOrderSubstitution; that
        /// counter grows in BuildHigherOrderExpression, so it caps how many higher-order expansions
        /// RefineResultTypePairs can trigger.
        /// </summary>
        private void ProcessTermPairs()
        {
            bool processed;
            do
            {
                processed = false;
                if (BuildEqualitiesFromPairs())
                {
                    processed = true;

                    if (Config.Done())
                    {
                        break;
                    }
                }

                if (RemoveTermPairs())
                {
                    processed = true;

                    if (Config.Done())
                    {
                        break;
                    }
                }

                if (RefineSettings())
                {
                    processed = true;
                    if (Config.Done())
                    {
                        break;
                    }
                }

                if (RemoveResultType())
                {
                    processed = true;
                    if (Config.Done())
                    {
                        break;
                    }
                }
            } while (processed && Config.Limits.OrderSubstitutionCount < TypeInferencerLimits.MaxOrderSubstitution);

            // After the loop, unless the run is done, the settings are substituted into each other
            // and into the conditions so both reflect the final equalities.
            if (!Config.Done())
            {
                MakeSubstitutions();
                MakeSubstitutionInConditions();
            }
        }

        /// <summary>
        /// A single dictionary of evaluated calls is created on first need and shared across all
        /// conditions, so a call that already has a result is not evaluated again. After each
        /// condition, every result collected so far is substituted into that condition. Calls that
        /// evaluate to null are not recorded and are attempted again wherever they reappear.
        /// </summary>
        private void ExecuteFunctionsInConditions()
        {
            Dictionary<MathInfo, MathInfo>? functions = null;
            foreach (TypeCondition condition in conditionList.Items)
            {
                foreach (MathInfo item in condition.TypeInstanceList)
                {
                    foreach (MathInfo functionExpression in GetFunctionExpressions(item))
                    {
                        if (functions == null || !functions.ContainsKey(functionExpression))
                        {
                            if (ExecuteFunction(functionExpression, true) is MathInfo functionResult)
                            {
                                if (functions == null)
                                {
                                    functions = new Dictionary<MathInfo, MathInfo>();
                                }
                                functions.Add(functionExpression, functionResult);
                            }
                        }
                    }
                }
                if (functions != null)
                {
                    foreach (var function in functions)
                    {
                        condition.MakeSubstitutions(function.Key, function.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Pre-order search that stops at the first function node on each path. Calls nested in
        /// another call's arguments are therefore covered only by the outer call.
        /// </summary>
        private IEnumerable<MathInfo> GetFunctionExpressions(MathInfo expr)
        {
            if (expr.IsFunction)
            {
                yield return expr;
            }
            else
            {
                foreach (MathInfo parameter in expr.Parameters)
                {
                    foreach (MathInfo item in GetFunctionExpressions(parameter))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Collects every function call found in the settings into a set, so each distinct call is
        /// evaluated once per round. Without executeAll, a call runs only when CanExecuteFunction
        /// allows it. A successful result replaces the call in all settings; a null result replaces
        /// it with TypeError but does not make the method return true. Example: setting T1 = f(T2)
        /// while T2 still appears in a pair is skipped unless executeAll is set.
        /// </summary>
        private bool ExecuteFunctionsInSettings(bool executeAll = false)
        {
            bool result = false;
            HashSet<MathInfo> functionExpressions = new HashSet<MathInfo>(GetFunctionExpressions());
            foreach (MathInfo functionExpression in functionExpressions)
            {
                if (executeAll || CanExecuteFunction(functionExpression))
                {
                    if (ExecuteFunction(functionExpression, false) is MathInfo functionResult)
                    {
                        ReplaceFunctionExpression(functionExpression, functionResult);
                        result = true;
                    }
                    else
                    {
                        ReplaceFunctionExpression(functionExpression, Predefined.TypeError);
                    }
                }
            }

            if (result)
            {
                Config.Step();
            }
            return result;
        }

        private IEnumerable<MathInfo> GetFunctionExpressions()
        {
            foreach (MathInfo item in settings.Values)
            {
                foreach (MathInfo expr in GetFunctionExpression(item))
                {
                    yield return expr;
                }
            }
        }

        /// <summary>
        /// Visits the children first and the node itself last, so function nodes at any depth are
        /// returned, inner calls before the calls that contain them.
        /// </summary>
        private IEnumerable<MathInfo> GetFunctionExpression(MathInfo setting)
        {
            foreach (MathInfo item in setting)
            {
                foreach (MathInfo parameter in GetFunctionExpression(item))
                {
                    yield return parameter;
                }
            }

            if (setting.IsFunction)
            {
                yield return setting;
            }
        }

        /// <summary>
        /// A call may run only when none of its type variables appears anywhere in either side of
        /// any pair, so no pending constraint can still change its arguments. A null expression is
        /// never runnable.
        /// </summary>
        private bool CanExecuteFunction(MathInfo? functionExpression)
        {
            if (functionExpression == null)
            {
                return false;
            }

            HashSet<MathInfo> typeVariables = new HashSet<MathInfo>(TypeFunctions.GetTypeVariables(functionExpression));
            
            foreach (MathInfo typeVariable in typeVariables)
            {
                if (TermPairsContains(typeVariable))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Searches both sides of every pair for the variable, anywhere inside the expression. With
        /// ignoreResultType set, pairs whose left side is a ResultType node are skipped entirely,
        /// including their right side.
        /// </summary>
        private bool TermPairsContains(MathInfo typeVariable, bool ignoreResultType = false)
        {
            foreach (var pair in pairsList.Pairs)
            {
                MathInfo lhs = pair.LHSType.UniqueType;
                if (!ignoreResultType || lhs.NameID != NamesCore.ResultType)
                {
                    if (lhs.Contains(typeVariable))
                    {
                        return true;
                    }

                    MathInfo rhs = pair.RHSType.UniqueType;
                    if (rhs.Contains(typeVariable))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each CoreDeclarationPlaceholder inside the call is replaced by the comparer's
        /// declarations before the comparer evaluates the call by name and parameter list. A null
        /// result signals failure to the callers.
        /// </summary>
        private MathInfo? ExecuteFunction(MathInfo functionExpression, bool fixedOnly)
        {
            functionExpression = functionExpression.ReplaceMatching(Predefined.CoreDeclarationPlaceholder, typeComparer.Declarations);
            return typeComparer.ExecuteFunction(functionExpression.NameID, functionExpression.Parameters.ToList());
        }

        /// <summary>
        /// Pushes every function-free setting into the pairs; settings that still hold a call are
        /// held back so unevaluated calls do not enter the pairs.
        /// </summary>
        private void MakeSubstitutionsInTermPairs()
        {
            foreach (MathInfo key in settings.Keys)
            {
                MathInfo setting = settings[key];
                if (!ContainsFunction(setting))
                {
                    MakeSubstitutionInPairs(key, setting);
                }
            }
        }

        /// <summary>
        /// Iterates a copy of the keys because the loop writes to the dictionary. UpdateSetting is
        /// called only when ReplaceMatching returned a different object, that is, when the call
        /// occurred in that setting.
        /// </summary>
        private void ReplaceFunctionExpression(MathInfo functionExpression, MathInfo functionResult)
        {
            foreach (MathInfo setting in settings.Keys.ToList())
            {
                MathInfo oldSetting = settings[setting];
                MathInfo newSetting = oldSetting.ReplaceMatching(functionExpression, functionResult);
                if (!ReferenceEquals(newSetting, oldSetting))
                {
                    UpdateSetting(setting, newSetting);
                }
            }
        }

        //The most general variable is the last variable in a chain of substitutions that can not be substituted
        //It needs to be updated on a regular basis because the list of term pairs grows.
        private void BuildMostGeneralVariableList()
        {
            // Repeats until the set stops growing, so a chain is followed whatever order the pairs
            // come in. Example with pairs v2 -> v3 then u1 -> v2 (u1 DotU, v2 and v3 DotV): the
            // first sweep adds u1 and v2, but v3 is missed because v2 was not yet present when its
            // pair was read; the second sweep adds v3; the third adds nothing and the loop ends.
            int prevCount;
            do
            {
                prevCount = mostGeneralVariables.Count;
                foreach (TermPair pair in pairsList.Pairs)
                {
                    MathInfo lhs = pair.LHSType.UniqueType;
                    MathInfo rhs = pair.RHSType.UniqueType;
                    if (TypeVariableProvider.IsDotUVariable(lhs))
                    {
                        mostGeneralVariables.Add(lhs);
                        if (TypeVariableProvider.IsDotVVariable(rhs))
                        {
                            mostGeneralVariables.Add(rhs);
                        }
                    }
                    if (mostGeneralVariables.Contains(lhs) && TypeVariableProvider.IsDotVVariable(rhs))
                    {
                        mostGeneralVariables.Add(rhs);
                    }
                }
            } while (mostGeneralVariables.Count > prevCount);
        }

        /// <summary>
        /// Runs nine pair-to-setting passes in a fixed order and returns whether any of them
        /// changed something. It returns true at once when Config reports done after a change,
        /// leaving the remaining passes for a later call.
        /// </summary>
        private bool BuildEqualitiesFromPairs()
        {
            bool result = false;
            if (pairsList.SimplifyTermPairs(typeComparer))
            {
                result = true;
                if (Config.Done())
                {
                    return true;
                }
            }

            if (MoveEqualityPairsToSettings())
            {
                result = true;
                if (Config.Done())
                {
                    return true;
                }
            }

            if (pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer))
            {
                result = true;
                if (Config.Done())
                {
                    return true;
                }
            }

            // After equalities are taken from both sides of a variable, pairs that no longer
            // constrain anything are removed before the next pass reads them.
            if (BuildBothSideEqualities())
            {
                pairsList.RemoveUnneededTermPairs();
                result = true;
                if (Config.Done())
                {
                    return true;
                }
            }

            if (BuildLeftOnlyEqualities())
            {
                result = true;
                if (Config.Done())
                {
                    return true;
                }
            }

            if (BuildRightEqualities())
            {
                result = true;
                if (Config.Done())
                {
                    return true;
                }
            }

            if (DiscardRightSideDotUPairs())
            {
                result = true;
                if (Config.Done())
                {
                    return true;
                }
            }

            if (BuildTypeVariableEqualities())
            {
                result = true;
                if (Config.Done())
                {
                    return true;
                }
            }

            if (FlipDotUSettings())
            {
                result = true;
                if (Config.Done())
                {
                    return true;
                }
            }

            return result;
        }

        /// <summary>
        /// Drops every pair whose whole right side is a DotU variable. The pairs are copied to a
        /// list first because RemovePair changes the collection being filtered. No step is recorded
        /// here.
        /// </summary>
        private bool DiscardRightSideDotUPairs()
        {
            bool result = false;
            foreach (var pair in pairsList.Pairs.Where(pair => TypeVariableProvider.IsDotUVariable(pair.RHSType.UniqueType)).ToList())
            {
                pairsList.RemovePair(pair);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Pairs flagged as equalities become settings, left side to right side. Pairs whose left
        /// side is a ResultType node or a DotG variable stay as pairs. The left side must not
        /// already have a setting, because settings.Add throws on an existing key.
        /// </summary>
        private bool MoveEqualityPairsToSettings()
        {
            bool result = false;
            IEnumerable<TermPair> pairs = pairsList.Pairs.Where(pair => pair.Equality);
            foreach (TermPair pair in pairs.ToList())
            {
                if (pair.LHSType.UniqueType.NameID != NamesCore.ResultType && !TypeVariableProvider.IsDotGVariable(pair.LHSType.UniqueType))
                {
                    pairsList.RemovePair(pair);
                    settings.Add(pair.LHSType.UniqueType, pair.RHSType.UniqueType);
                    result = true;
                }
            }

            if (result)
            {
                Config.Step();
            }
            return result;
        }

        private bool IsValidInstance(MathInfo intersection, MathInfo typeVariable, MathInfo instance)
        {
            MathInfo newType = intersection.ReplaceMatching(typeVariable, instance);
            HashSet<MathInfo> typeVariables = new HashSet<MathInfo>(TypeFunctions.GetTypeVariables(newType));

            if (typeVariables.Count == 0)
            {
                if (newType.NameID == NamesCore.TypeIntersection && newType.ParameterCount >= 2)
                {
                    MathInfo result = typeComparer.EvaluateType(newType);
                    return !(result == null || result.NameID == NamesTypes.Null);
                }
                return false;
            }

            foreach (var item in typeVariables)
            {
                TypeCondition? condition = conditionList.Get(item);
                foreach (MathInfo possible in condition.TypeInstanceList)
                {
                    if (IsValidInstance(newType, item, possible))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Order matters: ResultType pairs are expanded first, then compound settings are
        /// evaluated, then substitutions and simplifications alternate until the settings stop
        /// changing. Unions and intersections are split last, and each split is followed by another
        /// round of simplification and substitution.
        /// </summary>
        private bool RefineSettings()
        {
            bool result = false;

            if (RefineResultTypePairs())
            {
                result = true;
                if (Config.Done())
                {
                    return result;
                }

                if (MakeSubstitutions() && Config.Done())
                {
                    return result;
                }
            }

            if (SimplifySettings())
            {
                result = true;
                if (Config.Done())
                {
                    return result;
                }
            }

            // Continues while MakeSubstitutions still finds a setting that mentions another
            // setting's key; a simplification runs after each round.
            while (MakeSubstitutions())
            {
                result = true;
                if (Config.Done())
                {
                    return result;
                }

                if (SimplifySettings() && Config.Done())
                {
                    return result;
                }
            }

            if (RefineIntersectionAndUnionInSettings())
            {
                result = true;
                if (Config.Done())
                {
                    return result;
                }

                if (SimplifySettings() && Config.Done())
                {
                    return result;
                }

                if (MakeSubstitutions() && Config.Done())
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Works in two phases: first it collects every set variable referenced by any condition
        /// instance, then it substitutes each of them into every condition, not only the one that
        /// referenced it. Collecting first means the instance lists are not rewritten while they
        /// are being enumerated.
        /// </summary>
        private void MakeSubstitutionInConditions()
        {
            HashSet<MathInfo> variables = new HashSet<MathInfo>();
            foreach (var condition in conditionList.Items)
            {
                foreach (MathInfo condtionVariable in condition.TypeInstanceList)
                {
                    foreach (MathInfo item in TypeFunctions.GetTypeVariables(condtionVariable))
                    {
                        if (settings.ContainsKey(item))
                        {
                            variables.Add(item);
                        }
                    }
                }
            }
            
            foreach (MathInfo variable in variables)
            {
                foreach (var condition in conditionList.Items)
                {
                    condition.MakeSubstitutions(variable, settings[variable]);
                }
            }
        }

        /// <summary>
        /// Starts with the pair list's own cleanup, then drops pairs that have become redundant. A
        /// variable qualifies when its setting holds no function call and it is a DotU, DotV or
        /// DotR variable. A pair is removed when either whole side equals such a variable, except
        /// pairs whose left side is a ResultType node. A side that only contains the variable
        /// nested inside it does not count.
        /// </summary>
        private bool RemoveTermPairs()
        {
            bool result = pairsList.RemoveUnneededTermPairs();

            HashSet<MathInfo> settingVarList = new HashSet<MathInfo>();

            foreach (MathInfo variable in settings.Keys)
            {
                if (!ContainsFunction(settings[variable]))
                {
                    if (TypeVariableProvider.IsDotUVariable(variable))
                    {
                        settingVarList.Add(variable);
                    }
                    else if (TypeVariableProvider.IsDotVVariable(variable))
                    {
                        settingVarList.Add(variable);
                    }
                    else if (TypeVariableProvider.IsDotRVariable(variable))
                    {
                        settingVarList.Add(variable);
                    }
                }
            }

            // Queues a copy of the pairs because RemovePair changes the live collection.
            Queue<TermPair> pairs = new Queue<TermPair>(pairsList.Pairs);
            while (pairs.Count > 0)
            {
                TermPair pair = pairs.Dequeue();
                if (CanRemovePair(pair, settingVarList))
                {
                    pairsList.RemovePair(pair);
                    result = true;
                }
            }

            if (result)
            {
                Config.Step();
            }
            return result;
        }

        private bool CanRemovePair(TermPair pair, HashSet<MathInfo> settingVarList)
        {
            MathInfo lhs = pair.LHSType.UniqueType;
            MathInfo rhs = pair.RHSType.UniqueType;
            if (lhs.NameID == NamesCore.ResultType)
            {
                return false;
            }

            if (settingVarList.Contains(lhs) || settingVarList.Contains(rhs))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each group of linked variables, every candidate binding from TypeSetInstances is
        /// scored by its inconsistency count, and only the best are kept. With a best count of zero
        /// all ties are kept; with a positive best only the first binding at that count is kept.
        /// Example with counts 3, 1, 1, 0, 0: keep the first; the 1 clears the list and is kept;
        /// the second 1 is skipped; the first 0 clears the list and is kept; the last 0 is added
        /// too.
        /// </summary>
        private void RefinePartialSolutions()
        {
            Dictionary<MathInfo, HashSet<MathInfo>> variableBindings = new Dictionary<MathInfo, HashSet<MathInfo>>();
            Dictionary<TypeVariableSet, List<TypePartialSolution>> variableBindingLists = new Dictionary<TypeVariableSet, List<TypePartialSolution>>();
            foreach (TypeVariableSet typeVariablesSet in TypeVariableSets())
            {
                if (Config.Done())
                {
                    break;
                }

                var bestInconsistensies = int.MaxValue;
                TypePartialSolution solution = new TypePartialSolution(typeVariablesSet, settings.Values, pairsList, typeComparer);

                foreach (var variableBindingList in typeVariablesSet.TypeSetInstances())
                {
                    if (Config.Done())
                    {
                        break;
                    }

                    var partialSolution = new TypePartialSolution(solution, variableBindingList);
                    // Bindings worse than the best so far are discarded without creating a list
                    // entry for the group.
                    if (partialSolution.Inconsistencies <= bestInconsistensies)
                    {
                        if (!variableBindingLists.ContainsKey(typeVariablesSet))
                        {
                            variableBindingLists.Add(typeVariablesSet, new List<TypePartialSolution>());
                        }

                        if (partialSolution.Inconsistencies < bestInconsistensies)
                        {
                            bestInconsistensies = partialSolution.Inconsistencies;
                            variableBindingLists[typeVariablesSet].Clear();
                        }

                        if (partialSolution.Inconsistencies == 0 || variableBindingLists[typeVariablesSet].Count == 0)
                        {
                            variableBindingLists[typeVariablesSet].Add(partialSolution);
                        }
                    }
                }
            }

            // Merges the kept bindings per variable into a set. A List value contributes its
            // elements separately, so bindings drawn from several solutions pool their
            // alternatives.
            foreach (var typeVariablesSetInstanceList in variableBindingLists.Values)
            {
                foreach (var instance in typeVariablesSetInstanceList)
                {
                    foreach (var variable in instance.Solution.Keys)
                    {
                        if (!variableBindings.ContainsKey(variable))
                        {
                            variableBindings.Add(variable, new HashSet<MathInfo>());
                        }

                        MathInfo printInteger = instance.Solution[variable];
                        if (printInteger != null)
                        {
                            if (printInteger.NameID == NamesCode.List)
                            {
                                foreach (MathInfo item in printInteger)
                                {
                                    variableBindings[variable].Add(item);
                                }
                            }
                            else
                            {
                                variableBindings[variable].Add(printInteger);
                            }
                        }
                    }
                }
            }

            // Keys with more nodes are processed first, with ties broken by name, so compound keys
            // are substituted before the simpler keys they may contain.
            foreach (var nxtKey in variableBindings.Keys.OrderByDescending(key => key.Nodes).ThenBy(key => NameList.GetName(key.NameID)))
            {
                MathInfo? nxtSetting = null;
                HashSet<MathInfo> settingvariableBindings = variableBindings[nxtKey];

                // One distinct value becomes the setting directly; several become a List of
                // alternatives. An empty set leaves the key unset.
                if (settingvariableBindings.Count == 1)
                {
                    nxtSetting = settingvariableBindings.First();
                }
                else if (settingvariableBindings.Count > 1)
                {
                    nxtSetting = new MathInfo(NamesCode.List, settingvariableBindings, null, Predefined.TypeType, typeComparer);
                }

                if (nxtSetting != null)
                {
                    // The value is first substituted into existing settings. Only type variables
                    // and TypeLocation keys become settings themselves, and settings.Add throws if
                    // such a key already has one. Pairs that mention the key then get all settings
                    // applied.
                    MakeSettingSubstitutions(nxtKey, nxtSetting);
                    if (nxtKey.IsTypeVariable || nxtKey.NameID == NamesCore.TypeLocation)
                    {
                        settings.Add(nxtKey, nxtSetting);
                    }

                    foreach (TermPair pair in pairsList.Pairs.Where(nxtPair => nxtPair.Contains(nxtKey)).ToList())
                    {
                        MakeSubstitutionsInTermPair(pair);
                    }
                }
            }
        }

        private int KeyOrder(MathInfo key)
        {
            int result = key.NameID;

            foreach (MathInfo item in key)
            {
                result += KeyOrder(item);
            }

            return result;
        }


        /// <summary>
        /// Produced lazily: each set is built from the settings and pairs at the moment it is
        /// requested. The seed and every member of a yielded set are removed from the remaining
        /// variables, so each variable belongs to at most one set. DotV and DotU variables never
        /// seed a set.
        /// </summary>
        private IEnumerable<TypeVariableSet> TypeVariableSets()
        {
            HashSet<MathInfo> remainingVariables = new HashSet<MathInfo>();
            foreach (MathInfo variable in variableList)
            {
                if (!TypeVariableProvider.IsDotVVariable(variable) && !TypeVariableProvider.IsDotUVariable(variable))
                {
                    remainingVariables.Add(variable);
                }
            }

            MathInfo nxtRemainingVariable = remainingVariables.FirstOrDefault();
            while (nxtRemainingVariable != null)
            {
                if (Config.Done())
                {
                    break;
                }

                var nxtSet = new TypeVariableSet(nxtRemainingVariable, settings.Values, pairsList.Pairs, conditionList, typeComparer);

                nxtSet.UpdateVariableList(remainingVariables);
                yield return nxtSet;

                remainingVariables.Remove(nxtRemainingVariable);
                foreach (MathInfo item in nxtSet.TypeVariableList)
                {
                    remainingVariables.Remove(item);
                }

                nxtRemainingVariable = remainingVariables.FirstOrDefault();
            }
        }

        /// <summary>
        /// For each setting key, it repeatedly takes the innermost union or intersection that has
        /// not been processed yet, reading the current value each time because a split rewrites the
        /// settings. The processed set is shared across keys, so an expression already handled is
        /// not revisited later. Intersections are always split when a split is available; unions
        /// only when ShouldMakeUnionSplit agrees. The inner break stops only the current key, and
        /// the outer check ends the loop.
        /// </summary>
        private bool RefineIntersectionAndUnionInSettings()
        {
            var excludedVariables = BuildExcludedVariables();

            HashSet<MathInfo> processed = new HashSet<MathInfo>();
            var settingKeys = settings.Keys.ToList();
            bool result = false;
            foreach (var key in settingKeys)
            {
                bool mostGeneral = mostGeneralVariables.Contains(key);
                for (var unionIntersection = GetUnionIntersectionExpression(settings[key], processed); unionIntersection != null; unionIntersection = GetUnionIntersectionExpression(settings[key], processed))
                {
                    processed.Add(unionIntersection);
                    // Expressions that involve a variable in a one-parameter ResultType pair are
                    // skipped, unless their members disagree in map order.
                    if (!ExcludedExpression(unionIntersection, excludedVariables) || OrderInconsistent(unionIntersection))
                    {
                        if (unionIntersection.NameID == NamesCore.TypeIntersection)
                        {
                            var split = new SplitIntersectionNew(unionIntersection, mostGeneral, settings, this.conditionList, typeComparer);
                            if (split.NewSettingExpr != null)
                            {
                                MakeSplit(split);
                                result = true;
                                Config.Step();
                                if (Config.Done())
                                {
                                    break;
                                }
                            }
                            continue;
                        }

                        if (unionIntersection.NameID == NamesCore.TypeUnion)
                        {
                            var split = new SplitUnionNew(unionIntersection, mostGeneral, settings, this.conditionList, typeComparer);
                            if (split.NewSettingExpr != null)
                            {
                                if (ShouldMakeUnionSplit(split))
                                {
                                    MakeSplit(split);
                                    result = true;
                                    Config.Step();
                                    if (Config.Done())
                                    {
                                        break;
                                    }
                                }
                                continue;
                            }
                        }
                    }
                }

                if (Config.Done())
                {
                    break;
                }
            }
            return result;
        }

        //union or intersection order must be consistent
        //(list of <int, bool>, int) <bool, list of <int, bool>*>
        private bool OrderInconsistent(MathInfo unionIntersection)
        {
            int order = -1;
            foreach (MathInfo item in unionIntersection)
            {
                var nxtOrder = TypeFunctions.CalculateMapOrder(item);
                if (order < 0)
                {
                    order = nxtOrder;
                }
                else if (nxtOrder != order)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Children are searched before the node itself, so the innermost unprocessed union or
        /// intersection is returned first.
        /// </summary>
        private MathInfo? GetUnionIntersectionExpression(MathInfo expr, HashSet<MathInfo> processed)
        {
            foreach (var item in expr)
            {
                var result = GetUnionIntersectionExpression(item, processed);
                if (result != null)
                {
                    return result;
                }
            }

            if ((expr.NameID == NamesCore.TypeIntersection || expr.NameID == NamesCore.TypeUnion) && !processed.Contains(expr))
            {
                return expr;
            }

            return null;
        }

        /// <summary>
        /// An expression whose parameters differ in map order is never excluded. Otherwise it is
        /// excluded when it contains any variable from excludedVariables. A null expression is not
        /// excluded.
        /// </summary>
        private bool ExcludedExpression(MathInfo? expr, HashSet<MathInfo> excludedVariables)
        {
            if (expr == null)
            {
                return false;
            }

            int order = -1;
            foreach (MathInfo item in expr.Parameters)
            {
                var nxtOrder = TypeFunctions.CalculateMapOrder(item);
                if (order < 0)
                {
                    order = nxtOrder;
                }
                else if (order != nxtOrder)
                {
                    return false;
                }
            }

            foreach (MathInfo variable in excludedVariables)
            {
                if (expr.Contains(variable))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the argument of every ResultType left side that has exactly one parameter;
        /// RefineIntersectionAndUnionInSettings leaves unions and intersections that mention these
        /// variables unsplit when their members agree in map order.
        /// </summary>
        private HashSet<MathInfo> BuildExcludedVariables()
        {
            HashSet<MathInfo> excludedVariables = new HashSet<MathInfo>();
            foreach (var tp in this.pairsList.Pairs)
            {
                if (tp.LHSType.UniqueType.NameID == NamesCore.ResultType && tp.LHSType.UniqueType.ParameterCount == 1)
                {
                    excludedVariables.Add(tp.LHSType.UniqueType.Parameter(1));
                }
            }

            return excludedVariables;
        }

        /// <summary>
        /// A split is made whenever the new setting expression or any of its type variables has a
        /// map order above zero. Otherwise it is made only when none of them appears in a pair,
        /// ignoring pairs whose left side is a ResultType node, so a union still tied to live
        /// constraints is kept whole.
        /// </summary>
        private bool ShouldMakeUnionSplit(SplitUnionIntersectionNewBase split)
        {
            int maxOrder = TypeFunctions.CalculateMapOrder(split.NewSettingExpr);

            foreach (MathInfo item in split.TypeVariables)
            {
                maxOrder = Math.Max(maxOrder, TypeFunctions.CalculateMapOrder(item));
            }


            if (maxOrder > 0)
            {
                return true;
            }

            if (TermPairsContains(split.NewSettingExpr, ignoreResultType: true))
            {
                return false;
            }

            foreach (MathInfo item in split.TypeVariables)
            {
                if (TermPairsContains(item, ignoreResultType: true))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds one new pair per type variable of the split, then replaces the processed expression
        /// with the new setting expression in every setting. It always returns true.
        /// </summary>
        private bool MakeSplit(SplitUnionIntersectionNewBase split)
        {
            //build term pairs for each
            List<TermPair> pairs = new List<TermPair>();
            foreach (MathInfo typeVariable in split.TypeVariables)
            {
                TermPair newPair = split.MakePair(typeVariable, typeComparer);
                pairs.Add(newPair);
            }

            foreach (TermPair pair in pairs)
            {
                pairsList.AddPair(pair);
            }


            foreach (MathInfo key in settings.Keys.ToList())
            {
                MathInfo setting = settings[key];
                MathInfo newSetting = setting.ReplaceMatching(split.ProcessExpr, split.NewSettingExpr);
                UpdateSetting(key, newSetting);
            }
            return true;
        }

        /// <summary>
        /// Any value larger than MaxNodeSize nodes is stored as TypeError, which stops
        /// substitutions from growing settings without bound.
        /// </summary>
        private void UpdateSetting(MathInfo key, MathInfo value)
        {
            if (value.Nodes > TypeInferencerLimits.MaxNodeSize)
            {
                value = Predefined.TypeError;
            }
            settings[key] = value;
        }

        //type t can have pairs a -> t, c -> t
        //what if a = b, b = d and d = a
        //convert those pairs to the most refined set of pairs in multiple pairs above
        //so a = {b, d}, b = {a, d} and d = {a, b}
        private bool RefineMultipleExplicit()
        {
            bool result = false;
            foreach (var item in genericTypes)
            {
                if (TypeVariableProvider.IsDotUVariable(item.Value.UniqueType) || TypeVariableProvider.IsDotVVariable(item.Value.UniqueType))
                {
                    if (RefineMultipleExplicitRight(item.Value))
                    {
                        result = true;
                    }

                    if (RefineMultipleExplicitLeft(item.Value))
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        //for t
        //pairs like a -> t, b -> t, c -> t can occur
        private bool RefineMultipleExplicitLeft(GenericType typeVariable)
        {
            List<TermPair>? pairs = null;
            foreach (TermPair pair in pairsList.Pairs)
            {
                if (typeVariable.UniqueType.IsSameAs(pair.RHSType.UniqueType))
                {
                    if (pair.LHSType.Category == TypeCategory.ExplicitType)
                    {
                        if (pairs == null)
                        {
                            pairs = new List<TermPair>();
                        }
                        pairs.Add(pair);
                    }
                }
            }

            if (pairs != null && pairs.Count > 1)
            {
                // A temporary union of the left sides is built and handed to the list-aware
                // evaluator.
                var temp = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(new MathInfo(NamesCore.TypeUnion, pairs.Select(p => p.LHSType.UniqueType), null, Predefined.TypeType, typeComparer), typeComparer);
                if (temp != null && !temp.IsSameAs(Predefined.TypeNull))
                {
                    for (int i = 0; i < pairs.Count; i++)
                    {
                        TermPair item = pairs[i];
                        if (i == 0)
                        {
                            DefinedType newType = new DefinedType(temp, typeComparer);
                            newType.InitializeUniqueTypes();
                            item.ReplaceLHSType(newType);
                        }
                        else
                        {
                            pairsList.RemovePair(item);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        //pairs like t -> a, t -> b, t -> c can occur
        private bool RefineMultipleExplicitRight(GenericType typeVariable)
        {
            List<TermPair>? pairs = null;
            foreach (TermPair pair in pairsList.Pairs)
            {
                if (typeVariable.UniqueType.IsSameAs(pair.LHSType.UniqueType))
                {
                    if (pair.RHSType.Category == TypeCategory.ExplicitType)
                    {
                        if (pairs == null)
                        {
                            pairs = new List<TermPair>();
                        }
                        pairs.Add(pair);
                    }
                }
            }

            if (pairs != null && pairs.Count > 1)
            {
                var temp = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(new MathInfo(NamesCore.TypeIntersection, pairs.Select(p => p.RHSType.UniqueType), null, Predefined.TypeType, typeComparer), typeComparer);
                if (temp != null && !temp.IsSameAs(Predefined.TypeNull))
                {
                    for (int i = 0; i < pairs.Count; i++)
                    {
                        TermPair item = pairs[i];
                        if (i == 0)
                        {
                            DefinedType newType = new DefinedType(temp, typeComparer);
                            newType.InitializeUniqueTypes();
                            item.ReplaceRHSParameter(newType);
                        }
                        else
                        {
                            pairsList.RemovePair(item);
                        }
                    }
                }
                return true;
            }
            return false;

        }

        //convert intersection(union(a, b), union(c, d))) to
        //memberset(a, union(b, intersection(union(c, d)))) or
        //memberset(b, union(a, intersection(union(c, d)))) or
        //memberset(c, union(intersection(a, b)), d)) or
        //memberset(d, union(intersection(a, b)), c))
        private void EvaluateUnionAndIntersectionInSettings()
        {
            MathInfo? union = settings.Values.Select(s => GetUnionAndIntersection(s)).Where(union => union != null).FirstOrDefault();
            while (union != null)
            {
                MathInfo? temp = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(union, typeComparer) ?? SelectTypeFromUnionIntersection(union);
                MakeSettingSubstitutions(union, temp);
                union = settings.Values.Select(s => GetUnionAndIntersection(s)).Where(union => union != null).FirstOrDefault();
            }
        }

        /// <summary>
        /// Picks the first member that TypeFunctions.IsExplicitType accepts, otherwise Object.
        /// </summary>
        private MathInfo SelectTypeFromUnionIntersection(MathInfo expr)
        {
            foreach (MathInfo item in expr)
            {
                if (TypeFunctions.IsExplicitType(item))
                {
                    return item;
                }
            }
            return Predefined.TypeObject;
        }

        /// <summary>
        /// Pre-order search: the node itself is checked before its parameters, so the outermost
        /// union or intersection is returned, unlike GetUnionIntersectionExpression, which returns
        /// the innermost.
        /// </summary>
        private MathInfo? GetUnionAndIntersection(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeUnion || typeExpr.NameID == NamesCore.TypeIntersection)
            {
                return typeExpr;
            }
            else
            {
                foreach (MathInfo param in typeExpr.Parameters)
                {

                    MathInfo? union = GetUnionAndIntersection(param);
                    if (union != null)
                    {
                        return union;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Variables that TypeObjectOrder reports become Object, both in every pair and as
        /// settings, and the pairs it reports as invalid are removed. Pairs made redundant by these
        /// changes are then cleaned up.
        /// </summary>
        private bool RefineObjectOrder()
        {
            bool result = false;

            TypeObjectOrder order = new TypeObjectOrder(pairsList.Pairs, typeComparer);
            foreach (MathInfo item in order.ObjectOrderVariables)
            {
                pairsList.SubstituteIntoPairs(item, Predefined.TypeObject, typeComparer);
                // settings.Add throws if one of these variables already has a setting.
                settings.Add(item, Predefined.TypeObject);
                result = true;
            }

            foreach (var item in order.InvalidTermPairs)
            {
                result = true;
                pairsList.RemovePair(item);
            }

            if (result)
            {
                pairsList.RemoveUnneededTermPairs();
                Config.Step();
            }

            return result;
        }

        /// <summary>
        /// For each unresolved variable that has both a right setting and a left setting and no
        /// parameter pairs, its left pairs are removed, the right side of its right pairs is
        /// replaced with the left setting, and the variable gets a setting. After a sweep that
        /// changed something, unions on left sides and intersections on right sides are split, and
        /// the sweep repeats if a split happened.
        /// </summary>
        private bool BuildBothSideEqualities()
        {
            bool result = false;
            bool stop;

            do
            {
                Queue<MathInfo> typeVariables = new Queue<MathInfo>(GetTypeVariableList());
                while (typeVariables.Count > 0)
                {
                    MathInfo typeVariable = typeVariables.Dequeue();
                    TypePairs typePairs = new TypePairs(typeVariable, pairsList);
                    MathInfo rightSetting = typePairs.BuildRightSetting(typeComparer);

                    if (rightSetting != null)
                    {
                        MathInfo leftSetting = typePairs.BuildLeftSetting(typeComparer);
                        if (leftSetting != null && typePairs.ParameterPairs.Count == 0)
                        {
                            //add pair equality(typeVariable, rightSetting to settings and remove from pairs
                            foreach (var pair in typePairs.LeftPairs)
                            {
                                pairsList.RemovePair(pair);
                            }

                            foreach (var pair in typePairs.RightPairs)
                            {
                                TermPairs.UpdatePairRHS(pair, leftSetting, typeComparer);
                            }

                            // When the right setting is most general, the variable is set to it
                            // and loses its own most-general mark. A most-general variable
                            // otherwise takes the left setting. In every other case the right
                            // setting is used.
                            if (mostGeneralVariables.Contains(rightSetting))
                            {
                                MakeSetting(typeVariable, rightSetting);
                                mostGeneralVariables.Remove(typeVariable);
                            }
                            else if (mostGeneralVariables.Contains(typeVariable))
                            {
                                MakeSetting(typeVariable, leftSetting);
                            }
                            else
                            {
                                MakeSetting(typeVariable, rightSetting);
                            }

                            result = true;
                            Config.Step();
                            if (Config.Done())
                            {
                                return result;
                            }
                        }
                    }
                }

                if (result)
                {
                    stop = RefineIntersectionAndUnionInTermPairs();
                }
                else
                {
                    stop = false;
                }

            } while (stop);

            return result;
        }

        /// <summary>
        /// A variable with no right pairs and no map pairs is bounded only from one side, so the
        /// setting built from its left pairs is used directly.
        /// </summary>
        private bool BuildLeftOnlyEqualities()
        {
            bool result = false;

            Queue<MathInfo> typeVariables = new Queue<MathInfo>(GetTypeVariableList());
            while (typeVariables.Count > 0)
            {
                MathInfo typeVariable = typeVariables.Dequeue();
                TypePairs typePairs = new TypePairs(typeVariable, pairsList);
                if (typePairs.RightPairs.Count == 0 && typePairs.MapPairs.Count == 0)
                {
                    MathInfo leftSetting = typePairs.BuildLeftSetting(typeComparer);
                    if (leftSetting != null)
                    {
                        MakeSetting(typeVariable, leftSetting);
                        result = true;
                        Config.Step();
                        if (Config.Done())
                        {
                            return result;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Variables that still have parameter pairs take the setting built from their right pairs.
        /// </summary>
        private bool BuildRightEqualities()
        {
            bool result = false;

            Queue<MathInfo> typeVariables = new Queue<MathInfo>(GetTypeVariableList());
            while (typeVariables.Count > 0)
            {
                MathInfo typeVariable = typeVariables.Dequeue();
                TypePairs typePairs = new TypePairs(typeVariable, pairsList);
                MathInfo rightSetting = typePairs.BuildRightSetting(typeComparer);
                if (rightSetting != null && typePairs.ParameterPairs.Count > 0)
                {
                    MakeSetting(typeVariable, rightSetting);
                    result = true;
                    Config.Step();
                    if (Config.Done())
                    {
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A variable with no parameter pairs takes whatever setting TypePairs.BuildSetting
        /// produces from its remaining pairs.
        /// </summary>
        private bool BuildTypeVariableEqualities()
        {
            bool result = false;
            Queue<MathInfo> typeVariables = new Queue<MathInfo>(GetTypeVariableList());
            while (typeVariables.Count > 0)
            {
                MathInfo typeVariable = typeVariables.Dequeue();
                TypePairs typePairs = new TypePairs(typeVariable, pairsList);
                if (typePairs.ParameterPairs.Count == 0)
                {
                    MathInfo setting = typePairs.BuildSetting(typeComparer);
                    if (setting != null)
                    {
                        MakeSetting(typeVariable, setting);
                        result = true;
                        Config.Step();
                        if (Config.Done())
                        {
                            return result;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Yields lazily. Each caller copies the result into a queue at once, so the list reflects
        /// the settings before that caller's loop begins.
        /// </summary>
        private IEnumerable<MathInfo> GetTypeVariableList()
        {
            foreach (var item in genericTypes.Values)
            {
                if (ShouldIncludeTypeVariable(item))
                {
                    yield return item.UniqueType;
                }
            }
        }

        /// <summary>
        /// A generic type is a candidate only if it has no setting yet and its category is
        /// TypeVariable, UndefinedVariable or ResultType. It is also left out if it appears nested
        /// in a DotR pair's right side, or if it is a ResultType variable occurring on a left side
        /// that also contains a ResultType node.
        /// </summary>
        private bool ShouldIncludeTypeVariable(GenericType generic)
        {
            if (settings.ContainsKey(generic.UniqueType))
            {
                return false;
            }

            if (generic.Category != TypeCategory.TypeVariable && generic.Category != TypeCategory.UndefinedVariable && generic.Category != TypeCategory.ResultType)
            {
                return false;
            }

            if (InDotRPair(generic.UniqueType))
            {
                return false;
            }

            if (generic.Category == TypeCategory.ResultType && IsInResultType(generic.UniqueType))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only counts right sides that have parameters, so a pair whose right side is exactly the
        /// variable does not count.
        /// </summary>
        private bool InDotRPair(MathInfo uniqueType)
        {
            foreach (TermPair pair in this.pairsList.Pairs)
            {
                MathInfo lhs = pair.LHSType.UniqueType;
                MathInfo rhs = pair.RHSType.UniqueType;

                if (TypeVariableProvider.IsDotRVariable(lhs) && rhs.Contains(uniqueType) && rhs.ParameterCount > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsInResultType(MathInfo uniqueType)
        {
            foreach (TermPair pair in this.pairsList.Pairs)
            {
                if (IsResultTypePair(pair, uniqueType))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsResultTypePair(TermPair pair, MathInfo uniqueType)
        {
            return pair.LHSType.UniqueType.Contains(NamesCore.ResultType) && pair.LHSType.UniqueType.Contains(uniqueType);
        }

        /// <summary>
        /// For each ResultType(v) pair with v a type variable, v gets a fresh chain of To
        /// expressions whose depth is the highest map order among the pairs that have v as a whole
        /// side. The chain is substituted into all pairs right away, and compound pairs are refined
        /// once at the end if anything changed.
        /// </summary>
        private bool RefineResultTypePairs()
        {
            bool result = false;

            Queue<TermPair> pairs = new Queue<TermPair>(pairsList.Pairs.Where(pair => pair.LHSType.UniqueType.NameID == NamesCore.ResultType));
            while (pairs.Count > 0)
            {
                TermPair pair = pairs.Dequeue();
                if (pair.LHSType.UniqueType.ParameterCount == 1)
                {
                    MathInfo variable = pair.LHSType.UniqueType.Parameter(1);
                    if (variable.IsTypeVariable)
                    {
                        int order = GetMaxOrderInTermPairs(variable);
                        if (order > 0)
                        {
                            MathInfo highOrder = BuildHigherOrderExpression(order);
                            // settings.Add throws if v already has a setting.
                            MakeSetting(variable, highOrder);
                            MakeSubstitutionInPairs(variable, highOrder);
                            result = true;
                            Config.Step();
                            if (Config.Done())
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            if (result)
            {
                pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer);
            }

            return result;
        }

        /// <summary>
        /// Example with order 2: r is a new result-type variable; the first step gives To(a1, r)
        /// and the second To(a2, To(a1, r)), where a1 and a2 are new type variables. Every new
        /// variable is registered in genericTypes, and each one also raises OrderSubstitutionCount,
        /// which bounds the ProcessTermPairs loop.
        /// </summary>
        private MathInfo BuildHigherOrderExpression(int order)
        {
            MathInfo expr = variableProvider.NextResultTypeVariable();
            GenericType newType = new GenericType(TypeCategory.ResultType, expr, expr, typeComparer);
            genericTypes.Add(newType.UniqueType, newType);
            for (int i = 0; i < order; i++)
            {
                MathInfo newTypeVariable = variableProvider.NextTypeVariable();

                Config.Limits.OrderSubstitutionCount++;
                GenericType typeVariable = new GenericType(TypeCategory.TypeVariable, newTypeVariable, newTypeVariable, typeComparer);
                genericTypes.Add(typeVariable.UniqueType, typeVariable);

                expr = new MathInfo(NamesTypes.To, MathCommon.GetParameters(newTypeVariable, expr, null, null, null), null, Predefined.TypeType, typeComparer);
            }

            return expr;
        }

        /// <summary>
        /// Only pairs where the variable is a whole side count; the map order of the opposite side
        /// is taken, and the result is 0 when no pair qualifies.
        /// </summary>
        private int GetMaxOrderInTermPairs(MathInfo dotRVariable)
        {
            int result = 0;
            foreach (var item in pairsList.Pairs)
            {
                MathInfo lhs = item.LHSType.UniqueType;
                MathInfo rhs = item.RHSType.UniqueType;
                if (dotRVariable.IsSameAs(lhs))
                {
                    int order = TypeFunctions.CalculateMapOrder(rhs);
                    if (order > result)
                    {
                        result = order;
                    }
                }
                else if (dotRVariable.IsSameAs(rhs))
                {
                    int order = TypeFunctions.CalculateMapOrder(lhs);
                    if (order > result)
                    {
                        result = order;
                    }
                }
            }
            return result;
        }

        private int CalculateMapOrder(MathInfo typeExpr, Dictionary<MathInfo, int> typeVariableOrder)
        {
            if (typeVariableOrder.TryGetValue(typeExpr, out int value))
            {
                return value;
            }

            if (typeExpr.ParameterCount > 0)
            {
                return typeExpr.Parameters.Sum(p => CalculateMapOrder(p, typeVariableOrder)) + 1;
            }

            return 0;
        }

        /// <summary>
        /// Built from the pairs as they stood after the ResultType pairs were added and before the
        /// initial equalities and extra term pairs were applied.
        /// </summary>
        internal TermPairs OriginalPairsList { get; private set; }

        /// <summary>
        /// Pairs come first from the defined terms and the required type, then from the ResultType
        /// conditions. After the snapshot, each term's equalities become settings and are
        /// substituted into the pairs unless they contain a function call, and each term's own
        /// pairs are added. An equality whose key already has a setting makes settings.Add throw.
        /// </summary>
        private void BuildPairs(IEnumerable<TermTypeInfo> definedTerms, DefinedType requiredDefinedType, ITypeComparer typeComparer)
        {
            pairsList = new TermPairs(definedTerms, requiredDefinedType, typeComparer);

            BuildResultTypePairs(typeComparer);
            OriginalPairsList = new TermPairs(pairsList.Pairs);

            foreach (var nxtDefinedTerm in definedTerms)
            {
                if (nxtDefinedTerm.Equalities != null)
                {
                    foreach (var key in nxtDefinedTerm.Equalities.Keys)
                    {
                        MathInfo value = nxtDefinedTerm.Equalities[key];
                        settings.Add(key, value);
                        if (!ContainsFunction(value))
                        {
                            pairsList.SubstituteIntoPairs(key, value, typeComparer);
                        }
                    }
                }

                if (nxtDefinedTerm.TermPairs != null)
                {
                    foreach (var pair in nxtDefinedTerm.TermPairs)
                    {
                        pairsList.BuildPair(pair, typeComparer);
                    }
                }
            }
        }

        /// <summary>
        /// Iterates a copy because conditions are removed along the way. A one-parameter ResultType
        /// condition with a single instance becomes the pair ResultType(x) -&gt; instance. With
        /// several instances, a new generic type is registered, it takes over the instance list as
        /// its own condition, and the pair ResultType(x) -&gt; that type is added instead.
        /// </summary>
        private void BuildResultTypePairs(ITypeComparer typeComparer)
        {
            var conditions = new List<TypeCondition>(this.conditionList.Items);
            foreach (var condition in conditions)
            {
                MathInfo lhs = condition.LhsExpr;
                if (lhs.NameID == NamesCore.ResultType && lhs.ParameterCount == 1)
                {
                    conditionList.Remove(condition.Key);

                    if (condition.TypeInstanceList.Count() == 1)
                    {
                        MathInfo newLHS = condition.TypeInstanceList.First();
                        lhs = new MathInfo(NamesCore.ResultType, MathCommon.GetParameters(lhs.Parameter(1), null, null, null, null), null, Predefined.TypeType, typeComparer);

                        TermPair newPair = new TermPair(lhs, newLHS, true, typeComparer);
                        pairsList.AddPair(newPair);
                    }
                    else
                    {
                       
                        GenericType newGenericLHS = new GenericType(new MathInfo(NameList.RegisterName("U", "Variables"), Predefined.TypeType.NameID), TypeCategory.GenericType, this.variableProvider.NextGenericTypeVariable(), typeComparer, null);
                        genericTypes.Add(newGenericLHS.UniqueType, newGenericLHS);

                        TypeCondition newCondition = new TypeCondition(newGenericLHS.UniqueType, condition.TypeInstanceList);
                        conditionList.Add(newCondition);
                        lhs = new MathInfo(NamesCore.ResultType, MathCommon.GetParameters(lhs.Parameter(1), null, null, null, null), null, Predefined.TypeType, typeComparer);

                        TermPair newPair = new TermPair(lhs, newGenericLHS.UniqueType, true, typeComparer);
                        pairsList.AddPair(newPair);
                    }
                }
            }
        }

        /// <summary>
        /// Variables are taken from every defined type of every term, and DotG condition keys are
        /// added as well.
        /// </summary>
        private void BuildVariableList(IEnumerable<TermTypeInfo> definedTerms)
        {
            foreach (var termInfo in definedTerms)
            {
                foreach (var uniqueType in termInfo.DefinedTypes.Types)
                {
                    MathInfo typeExpr = uniqueType.UniqueType;
                    AddDefinedType(typeExpr);
                }
            }

            //variable list contains t in g -> t
            //variable list  (which is used to iterate the variables) need to be updated
            //when the defined type is replaced
            foreach (var condition in conditionList.Items)
            {
                if (TypeVariableProvider.IsDotGVariable(condition.Key))
                {
                    variableList.Add(condition.Key);
                }
            }
        }

        /// <summary>
        /// Recurses only through To nodes; type variables nested inside any other compound
        /// expression are not collected.
        /// </summary>
        private void AddDefinedType(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesTypes.To)
            {
                foreach (var parameter in typeExpr.Parameters)
                {
                    AddDefinedType(parameter);
                }
            }
            else if (typeExpr.IsTypeVariable || typeExpr.NameID == NamesCore.TypeLocation)
            {
                variableList.Add(typeExpr);
            }
        }

        //refine term pairs with compound type expressions
        //t -> [a]
        //[a] -> t
        //t -> function(x, y):(x -> y)
        //function(x, y):(x -> y) -> t
        internal void RefineCompoundPairs()
        {
            Queue<TermPair> queue = new Queue<TermPair>(pairsList.Pairs);
            while (queue.Count > 0)
            {
                TermPair pair = queue.Dequeue();

                if ((pair.RHSType.Category == TypeCategory.ExplicitType && pair.LHSType.Category == TypeCategory.MapType) ||
                     (pair.RHSType.Category == TypeCategory.MapType && pair.LHSType.Category == TypeCategory.ExplicitType) ||
                     (pair.RHSType.Category == TypeCategory.MapType && pair.LHSType.Category == TypeCategory.MapType) ||
                     (pair.RHSType.Category == TypeCategory.ExplicitType && pair.LHSType.Category == TypeCategory.TypeFunction) ||
                     (pair.RHSType.Category == TypeCategory.TypeFunction && pair.LHSType.Category == TypeCategory.ExplicitType) ||
                     (pair.RHSType.Category == TypeCategory.TypeFunction && pair.LHSType.Category == TypeCategory.TypeFunction))
                {
                    BuildCompoundPairs(pair, typeComparer);
                    pairsList.RemovePair(pair);
                    Config.Step();
                }
                if (Config.Done())
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Only two-parameter Subtype results become pairs. A side that is a known generic type
        /// reuses that type's Defined object; otherwise a new DefinedType is made, and on the right
        /// side a missing UniqueType falls back to OriginalType.
        /// </summary>
        private void BuildCompoundPairs(TermPair pair, ITypeComparer typeComparer)
        {
            foreach (var subtype in typeComparer.GetSubtypeConditions(pair.LHSType.UniqueType, pair.RHSType.UniqueType))
            {
                if (subtype.NameID == NamesCore.Subtype && subtype.ParameterCount == 2)
                {
                    MathInfo lhs = subtype.Parameter(1);
                    MathInfo rhs = subtype.Parameter(2);

                    DefinedType lhsType = this.genericTypes.ContainsKey(lhs) ? this.genericTypes[lhs].Defined : new DefinedType(lhs);
                    DefinedType rhsType;
                    if (this.genericTypes.TryGetValue(rhs, out GenericType nxtRHSGeneric))
                    {
                        rhsType = nxtRHSGeneric.Defined;
                    }
                    else
                    {
                        rhsType = new DefinedType(rhs, typeComparer);
                        rhsType.UniqueType ??= rhsType.OriginalType;
                    }

                    TermPair newPair = new TermPair(lhsType, rhsType);
                    this.pairsList.AddPair(newPair);
                }
            }
        }

        //Constant expressions such as 3.0 are not known to be decimal or integer so the condition should look like
        //Number = List@Condition(IntegerType, Decimal)
        //We know that there is no subtype of Number that has more than one instance
        //So, in this case, and others with an instance list count of 1, we know the variable
        //The issue becomes the presence of type variables in the instance list
        //for example, the list could be expession.Type, Decimal which could then allow for the possibilty
        //of expression.Type = Decimal and Number = Decimal
        //there are some pairs that will have to be removed, ie Number -> List@Condition(T, Decimal)
        //becomes Number -> Decimal
        //if T = expression.Type = List@Condition(Number) then
        //T -> List@Condition(expression.Type, Decimal)
        protected bool RefineSingleInstanceGenericTypes()
        {
            bool result = false;
            // Iterates a copy because matched conditions are removed. Each condition with exactly
            // one instance, other than a ResultType condition, becomes a setting, and every pair
            // that mentions its key gets all current settings applied.
            foreach (TypeCondition nxtCondition in conditionList.Items.ToList())
            {
                if (nxtCondition.TypeInstanceList.Count() == 1 && nxtCondition.LhsExpr.NameID != NamesCore.ResultType)
                {
                    MathInfo instance = nxtCondition.TypeInstanceList.Single();
                    conditionList.Remove(nxtCondition.Key);
                    MakeSetting(nxtCondition.Key, instance);

                    IEnumerable<TermPair> pairs = pairsList.Pairs.Where(nxtPair => nxtPair.Contains(nxtCondition.Key));

                    foreach (var item in pairs.ToList())
                    {
                        MakeSubstitutionsInTermPair(item);
                    }

                    result = true;
                }
            }

            if (result)
            {
                Config.Step();
            }
            return result;
        }

        /// <summary>
        /// Example: x -&gt; intersection(a, b) becomes x -&gt; a and x -&gt; b, and union(a, b)
        /// -&gt; y becomes a -&gt; y and b -&gt; y. When a pair's right side is an intersection,
        /// its left side is not split in the same call.
        /// </summary>
        private bool RefineIntersectionAndUnionInTermPairs()
        {
            bool result = false;
            Queue<TermPair> pairs = new Queue<TermPair>(pairsList.Pairs);
            while (pairs.Count > 0)
            {
                TermPair pair = pairs.Dequeue();
                MathInfo lhs = pair.LHSType.UniqueType;
                MathInfo rhs = pair.RHSType.UniqueType;

                if (rhs.NameID == NamesCore.TypeIntersection && rhs.ParameterCount > 1)
                {
                    pairsList.RemovePair(pair);
                    foreach (MathInfo item in rhs.Parameters)
                    {
                        DefinedType definedType = new DefinedType(item, typeComparer);
                        definedType.InitializeUniqueTypes();
                        TermPair newPair = new TermPair(pair.LHSType, definedType);
                        pairsList.AddPair(newPair);
                    }
                    result = true;
                }
                else if (lhs.NameID == NamesCore.TypeUnion && lhs.ParameterCount > 1)
                {
                    pairsList.RemovePair(pair);
                    foreach (MathInfo item in lhs.Parameters)
                    {
                        DefinedType definedType = new DefinedType(item, typeComparer);
                        definedType.InitializeUniqueTypes();
                        TermPair newPair = new TermPair(definedType, pair.RHSType);
                        pairsList.AddPair(newPair);
                    }
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Flips DotU settings first. It then builds a reverse index from each variable to the
        /// settings that contain it and walks the keys with DotV keys first, then keys that
        /// reference fewer other keys. Each function-free value is replaced into every dependent
        /// setting, which is then flattened, stripped of locations and of self-reference (possibly
        /// removing it), deduplicated and evaluated. Example: a = List(b), b = Integer gives a =
        /// List(Integer).
        /// </summary>
        private bool MakeSubstitutions()
        {
            if (FlipDotUSettings())
            {
                if (Config.Done())
                {
                    return true;
                }
            }

            // The index is built once before the loop; a setting removed during the loop is
            // skipped by the ContainsKey check.
            Dictionary<MathInfo, HashSet<MathInfo>> keyList = BuildKeysForSettingsContaining();
            // Caches the evaluation result per rewritten expression, so identical rewrites across
            // settings are evaluated once.
            Dictionary<MathInfo, MathInfo?> functionTest = new Dictionary<MathInfo, MathInfo?>();
            int hits = 0;
            bool result = false;
            Queue<MathInfo> keys = new Queue<MathInfo>(settings.Keys.OrderBy(key => DotVThenDotU(key)).ThenBy(key=> NumberOfSettingKeys(key)));
            while (keys.Count > 0)
            {
                var key = keys.Dequeue();
                if (settings.TryGetValue(key, out MathInfo? substitution))
                {
                    MathInfo newSubstitution = substitution;
                    if (!ContainsFunction(newSubstitution) && keyList.ContainsKey(key))
                    {
                        foreach (var settingVariable in keyList[key])
                        {
                            if (settings.ContainsKey(settingVariable))
                            {
                                MathInfo temp = settings[settingVariable].ReplaceMatching(key, newSubstitution).Flatten();
                                if (temp.Contains(NamesCore.TypeLocation))
                                {
                                    temp = SimplifyLocations(temp);
                                }

                                // Removing self-reference may leave nothing, in which case the
                                // dependent setting is deleted altogether.
                                temp = RemoveKeyFromSetting(settingVariable, temp!);

                                if (temp == null)
                                {
                                    settings.Remove(settingVariable);
                                }
                                else
                                {
                                    MathInfo rslt;
                                    if (functionTest.ContainsKey(temp))
                                    {
                                        rslt = functionTest[temp]!;
                                        hits++;
                                    }
                                    else
                                    {
                                        temp = RemoveDuplicateParameters(temp);
                                        if (NeedsEvaluateTypeSetting(temp))
                                        {
                                            rslt = EvaluateTypeSetting(temp);
                                            if (rslt == null)
                                            {
                                                rslt = temp;
                                            }
                                            functionTest.TryAdd(temp, rslt);
                                        }
                                        else
                                        {
                                            rslt = temp;
                                            functionTest.TryAdd(temp, rslt);
                                        }
                                    }

                                    UpdateSetting(settingVariable, rslt);
                                }
                                result = true;
                            }
                        }
                    }
                }
            }

            if (result)
            {
                Config.Step();
            }
            return result;
        }

        /// <summary>
        /// Turns a setting u = v, where u is DotU and v is a DotV variable without its own setting,
        /// into v = u, and replaces v with u in every pair. Keys are queued first because the
        /// dictionary is changed during the walk.
        /// </summary>
        private bool FlipDotUSettings()
        {
            bool result = false;

            Queue<MathInfo> keys = new Queue<MathInfo>(this.settings.Keys);
            while (keys.Count > 0)
            {
                MathInfo key = keys.Dequeue();
                if (TypeVariableProvider.IsDotUVariable(key))
                {
                    MathInfo newSubstitution = settings[key];
                    if (TypeVariableProvider.IsDotVVariable(newSubstitution) && !settings.ContainsKey(newSubstitution))
                    {
                        settings.Remove(key);
                        settings.Add(newSubstitution, key);
                        MakeSubstitutionInPairs(newSubstitution, key);
                        result = true;
                        Config.Step();
                        if (Config.Done())
                        {
                            return result;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Example: a = union(b, c) and d = b give {b: {a, d}, c: {a}}.
        /// </summary>
        private Dictionary<MathInfo, HashSet<MathInfo>> BuildKeysForSettingsContaining()
        {
            //build a list of keys that have each key in a setting
            //if there are no such settings, do nothing (probably an unused variable)
            Dictionary<MathInfo, HashSet<MathInfo>> keyList = new Dictionary<MathInfo, HashSet<MathInfo>>();
            foreach (MathInfo settingKey in this.settings.Keys)
            {
                foreach (MathInfo typeVariable in TypeFunctions.GetTypeVariables(this.settings[settingKey]))
                {
                    HashSet<MathInfo> keys;
                    if (!keyList.ContainsKey(typeVariable))
                    {
                        keys = new HashSet<MathInfo>();
                        keyList.Add(typeVariable, keys);
                    }
                    else
                    {
                        keys = keyList[typeVariable];
                    }
                    keys.Add(settingKey);
                }
            }
            return keyList;
        }

        /// <summary>
        /// Only unions and intersections are reduced; their parameters are reduced recursively
        /// first, and a set then merges equal parameters. If any parameter is a List the original
        /// is returned unchanged. A single distinct parameter replaces the whole expression, so
        /// union(T, T) becomes T.
        /// </summary>
        private MathInfo RemoveDuplicateParameters(MathInfo setting)
        {
            if (setting.ParameterCount == 0)
            {
                return setting;
            }
            else  if (setting.NameID != NamesCore.TypeIntersection && setting.NameID != NamesCore.TypeUnion)
            {
                return setting;
            }

            HashSet<MathInfo> parameters = new HashSet<MathInfo>(RemoveDuplicates(setting.Parameters));
            foreach (var item in parameters)
            {
                if (item.NameID == NamesCode.List)
                {
                    return setting;
                }
            }

            if (parameters.Count == 1)
            {
                return parameters.First();
            }

            if (HasChanged(setting, parameters))
            {
                return setting.ReplaceParameterAndType(parameters, setting.ExpressionType);
            }
            return setting;
        }

        /// <summary>
        /// Fewer distinct parameters than the original means a change; otherwise the parameters are
        /// compared position by position in the set's enumeration order.
        /// </summary>
        private static bool HasChanged(MathInfo setting, HashSet<MathInfo> parameters)
        {
            if (parameters.Count < setting.ParameterCount)
            {
                return true;
            }

            int i = 1;
            foreach (var item in parameters)
            {
                MathInfo param = setting.Parameter(i);
                if (!item.IsSameAs(param))
                {
                    return true;
                }
                i++;
            }
            return false;
        }

        private IEnumerable<MathInfo> RemoveDuplicates(IEnumerable<MathInfo> parameters)
        {
            foreach (var item in parameters)
            {
                yield return RemoveDuplicateParameters(item);
            }
        }

        /// <summary>
        /// Settings containing a function call are never evaluated, and anything other than a union
        /// or intersection always is. A union or intersection is evaluated only if it nests another
        /// one or has more than one member that is not a type variable. Example: union(T, A) is
        /// left alone, while union(A, B) is evaluated.
        /// </summary>
        private bool NeedsEvaluateTypeSetting(MathInfo setting)
        {
            if (ContainsFunction(setting))
            {
                return false;
            }

            if (setting.NameID != NamesCore.TypeIntersection && setting.NameID != NamesCore.TypeUnion)
            {
                return true;
            }

            int count = 0;
            foreach (var item in setting)
            {
                if (item.NameID == NamesCore.TypeIntersection || item.NameID == NamesCore.TypeUnion)
                {
                    return true;
                }
                if (!item.IsTypeVariable)
                {
                    count++;
                }
            }

            return count > 1;
        }

        //result  dotu = dotv type variables before dotu type variables
        private int DotVThenDotU(MathInfo key)
        {
            return TypeVariableProvider.IsDotVVariable(key) ? 0 : 1;
        }

        /// <summary>
        /// Counts the variables in a setting that have settings of their own, so settings depending
        /// on fewer unresolved keys are processed first.
        /// </summary>
        private int NumberOfSettingKeys(MathInfo key)
        {
            int count = 0;
            foreach (var item in TypeFunctions.GetTypeVariables(settings[key]))
            {
                if (settings.ContainsKey(item))
                {
                    count++;
                }
            }
            return count;
        }

        //Replace currentExpr with newExpr in all term pairs.
        private void MakeSubstitutionInPairs(MathInfo currentExpr, MathInfo newExpr)
        {
            Queue<TermPair> pairs = new Queue<TermPair>(pairsList.Pairs);
            while (pairs.Count > 0)
            {
                TermPair pair = pairs.Dequeue();
                MathInfo lhsExpr = pair.LHSType.UniqueType.ReplaceMatching(currentExpr, newExpr);
                MathInfo rhsExpr = pair.RHSType.UniqueType.ReplaceMatching(currentExpr, newExpr);
                if (!ReferenceEquals(lhsExpr, pair.LHSType.UniqueType) || !ReferenceEquals(rhsExpr, pair.RHSType.UniqueType))
                {
                    pairsList.RemovePair(pair);

                    if (!ReferenceEquals(lhsExpr, pair.LHSType.UniqueType))
                    {
                        TermPairs.UpdatePairLHS(pair, lhsExpr, typeComparer);
                    }

                    if (!ReferenceEquals(rhsExpr, pair.RHSType.UniqueType))
                    {
                        TermPairs.UpdatePairRHS(pair, rhsExpr, typeComparer);
                    }
                    pairsList.AddPair(pair);
                }
            }
        }

        /// <summary>
        /// Applies every setting, transitively, to both sides of one pair. The pair is left as is
        /// when the result would contain a function call.
        /// </summary>
        private void MakeSubstitutionsInTermPair(TermPair pair)
        {
            MathInfo lhsExpr = MakeTypeSubstitutions(pair.LHSType.UniqueType, new HashSet<MathInfo>());
            MathInfo rhsExpr = MakeTypeSubstitutions(pair.RHSType.UniqueType, new HashSet<MathInfo>());

            if (!ReferenceEquals(lhsExpr, pair.LHSType.UniqueType) || !ReferenceEquals(rhsExpr, pair.RHSType.UniqueType))
            {
                if (!ContainsFunction(lhsExpr) && !ContainsFunction(rhsExpr))
                {
                    pairsList.RemovePair(pair);

                    if (!ReferenceEquals(lhsExpr, pair.LHSType.UniqueType))
                    {
                        TermPairs.UpdatePairLHS(pair, lhsExpr, typeComparer);
                    }

                    if (!ReferenceEquals(rhsExpr, pair.RHSType.UniqueType))
                    {
                        TermPairs.UpdatePairRHS(pair, rhsExpr, typeComparer);
                    }
                    pairsList.AddPair(pair);
                }
            }
        }

        /// <summary>
        /// Follows chains of settings; the parents set stops cycles. Example with a = b and b = a:
        /// a leads to b, b leads back to a, a is already a parent, so a itself is returned. Each
        /// child starts with a fresh parents set, so the cycle guard applies only along one chain.
        /// </summary>
        private MathInfo MakeTypeSubstitutions(MathInfo typeExpr, HashSet<MathInfo> parents)
        {
            //if this expression already has been replaced by substitutions from its parents then return then just return it
            if (this.settings.ContainsKey(typeExpr) && !parents.Contains(typeExpr))
            {
                parents.Add(typeExpr);
                return MakeTypeSubstitutions(this.settings[typeExpr], parents);
            }

            if (typeExpr.ParameterCount > 0)
            {
                bool changed = false;
                List<MathInfo> newParams = new List<MathInfo>();
                foreach (MathInfo item in typeExpr)
                {
                    MathInfo newParam = MakeTypeSubstitutions(item, new HashSet<MathInfo>());
                    if (!ReferenceEquals(newParam, item))
                    {
                        changed = true;
                    }
                    newParams.Add(newParam);
                }

                if (changed)
                {
                    //returns: list, intersection, union, maybe condition, 
                    return typeExpr.ReplaceParameterAndType(newParams, typeExpr.ExpressionType).Flatten();
                }
            }

            return typeExpr;
        }

        /// <summary>
        /// Every compound setting without function calls is evaluated; a null result leaves that
        /// setting unchanged.
        /// </summary>
        private bool SimplifySettings()
        {
            bool result = false;

            foreach (MathInfo item in settings.Keys.ToList())
            {
                MathInfo setting = settings[item];
                if (setting.ParameterCount > 0 && !ContainsFunction(setting))
                {
                    MathInfo? settingValue = EvaluateTypeSetting(setting);
                    if (settingValue != null)
                    {
                        UpdateSetting(item, settingValue);
                        result = true;
                    }
                }
            }

            if (result)
            {
                Config.Step();
            }
            return result;
        }

        /// <summary>
        /// Unions and intersections are first normalised with ConvertIntersectionOfUnion. If an
        /// intersection then evaluates to Null while none of its members is Null, the result is
        /// discarded and null is returned, so the caller keeps the unevaluated setting.
        /// </summary>
        private MathInfo? EvaluateTypeSetting(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeIntersection || typeExpr.NameID == NamesCore.TypeUnion)
            {
                typeExpr = TypeFunctions.ConvertIntersectionOfUnion(typeExpr, typeComparer);
            }

            bool isIntersection = typeExpr.NameID == NamesCore.TypeIntersection;
            MathInfo? rslt = EvaluateUnionIntersection.Evaluate(typeExpr, typeComparer);

            if (isIntersection && Predefined.TypeNull.IsSameAs(rslt!))
            {
                bool nullIncluded = false;
                foreach (var item in typeExpr.Parameters)
                {
                    if (item.IsSameAs(Predefined.TypeNull))
                    {
                        nullIncluded = true;
                    }
                }
                if (!nullIncluded)
                {
                    return null;
                }
            }
            return rslt;
        }

        /// <summary>
        /// settings.Add throws on an existing key, so a variable may be set here only once.
        /// </summary>
        private void MakeSetting(MathInfo variable, MathInfo settingExpr)
        {
            settings.Add(variable, settingExpr);
        }

        private MathInfo? GetTypeIntersectionUnionExpression(MathInfo expr)
        {
            foreach (var item in expr)
            {
                MathInfo? rslt = GetTypeIntersectionUnionExpression(item);
                if (rslt != null)
                {
                    return rslt;
                }
            }

            if (expr.NameID == NamesCore.TypeIntersection || expr.NameID == NamesCore.TypeUnion)
            {
                return expr;
            }
            return null;
        }

        /// <summary>
        /// Replaces one key in every setting that contains it, then flattens, resolves locations
        /// and removes self-reference. Unlike UpdateSetting, this write applies no node-size limit.
        /// </summary>
        private void MakeSettingSubstitutions(MathInfo key, MathInfo setting)
        {
            foreach (MathInfo nxtKey in settings.Keys.ToList())
            {
                MathInfo nxtSetting = settings[nxtKey];
                if (nxtSetting.Contains(key))
                {
                    MathInfo temp = nxtSetting.ReplaceMatching(key, setting).Flatten();
                    if (temp.Contains(NamesCore.TypeLocation))
                    {
                        temp = SimplifyLocations(temp);
                    }

                    temp = RemoveKeyFromSetting(nxtKey, temp!);
                    if (temp == null)
                    {
                        settings.Remove(nxtKey);
                    }
                    else
                    {
                        settings[nxtKey] = temp;
                    }
                }
            }
        }

        //Remove keys from settings that refer to themselves
        //example k = union(a -> b, k)
        private MathInfo? RemoveKeyFromSetting(MathInfo key, MathInfo newSetting)
        {
            if (newSetting.Contains(key))
            {
                if (key.IsSameAs(newSetting))
                {
                    newSetting = null;
                }
                else if (newSetting.NameID == NamesCore.TypeUnion && TypeVariableProvider.IsDotUVariable(key) && newSetting.Parameters.Where(p => p.IsSameAs(key)).Count() > 0)
                {
                    newSetting = null;
                }
                else if (newSetting.NameID == NamesCore.TypeIntersection || newSetting.NameID == NamesCore.TypeUnion)
                {
                    MathInfo? temp = TypeFunctions.ConvertIntersectionOfUnion(newSetting, typeComparer);
                    if (temp != null)
                    {
                        newSetting = temp;
                    }

                    List<MathInfo> remainingExpr = new List<MathInfo>();
                    foreach (var item in newSetting)
                    {
                        if (!item.IsSameAs(key))
                        {
                            if (item.Contains(key))
                            {
                                MathInfo? tempItem = RemoveKeyFromSetting(key, item);
                                if (tempItem != null)
                                {
                                    remainingExpr.Add(tempItem);
                                }
                            }
                            else
                            {
                                remainingExpr.Add(item);
                            }
                        }
                    }

                    if (remainingExpr.Count == 1)
                    {
                        newSetting = remainingExpr[0];
                    }
                    else
                    {
                        newSetting = newSetting.ReplaceParameterAndType(remainingExpr, newSetting.ExpressionType);
                    }
                }
            }
            return newSetting;
        }

        /// <summary>
        /// A two-parameter TypeLocation is resolved through the MathLocation built from its second
        /// parameter, element by element when the location is a List. If a single lookup gives null
        /// the expression is kept; other nodes are rebuilt only when a child changed.
        /// </summary>
        private MathInfo SimplifyLocations(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeLocation && typeExpr.ParameterCount == 2)
            {
                MathLocation dims = MathLocation.CreateFromAtExpr(typeExpr.Parameter(2))!;
                MathInfo location = typeExpr.Parameter(1);

                MathInfo? newExpr;
                if (location.NameID == NamesCode.List)
                {
                    List<MathInfo> newParams = new List<MathInfo>();
                    foreach (MathInfo item in location)
                    {
                        newParams.Add(dims.Get(item));
                    }
                    newExpr = new MathInfo(NamesCode.List, newParams, null, Predefined.TypeType, typeComparer);
                }
                else
                {
                    newExpr = dims.Get(typeExpr.Parameter(1));
                }

                if (newExpr != null)
                {
                    return newExpr;
                }
            }
            else if (typeExpr.ParameterCount > 0)
            {
                bool changed = false;
                List<MathInfo> newParams = new List<MathInfo>();
                foreach (MathInfo item in typeExpr)
                {
                    MathInfo newParam = SimplifyLocations(item);
                    if (!ReferenceEquals(newParam, item))
                    {
                        changed = true;
                    }
                    newParams.Add(newParam);
                }
                if (changed)
                {
                    return new MathInfo(typeExpr.NameID, newParams, null, typeExpr.ExpressionType, typeComparer);
                }
            }

            return typeExpr;
        }

        /// <summary>
        /// ResultType(x) pairs are rewritten only when GetTypeOrders gives x no nonzero order, so
        /// map types are not pushed into result types.
        /// </summary>
        private bool RemoveResultType()
        {
            bool result = false;
            Dictionary<MathInfo, int> typeOrders = GetTypeOrders();
            foreach (var pair in pairsList.Pairs.Where(pair => HasDotRInResultType(pair)).ToList())
            {
                MathInfo variable = pair.LHSType.UniqueType.Parameter(1);

                //Do not substitute mapTypes into result types
                if (!typeOrders.ContainsKey(variable))
                {
                    if (RemoveResultTypeFromPair(pair))
                    {
                        result = true;
                    }
                }
            }

            if (result)
            {
                Config.Step();
            }
            return result;
        }

        /// <summary>
        /// Seeds orders from the settings, then propagates them through every pair in both
        /// directions, skipping ResultType left sides, until no order changes. Zero orders are
        /// dropped. Within each union or intersection found in the settings, all variables then
        /// take the order of the last member found to have one.
        /// </summary>
        private Dictionary<MathInfo, int> GetTypeOrders()
        {
            Dictionary<MathInfo, int> variableTypeOrder = new Dictionary<MathInfo, int>();
            foreach (MathInfo key in this.settings.Keys)
            {
                UpdateTypeOrder(variableTypeOrder, key, this.settings[key]);
            }

            bool updated;
            do
            {
                updated = false;
                foreach (TermPair pair in this.pairsList.Pairs)
                {
                    MathInfo lhs = pair.LHSType.UniqueType;
                    MathInfo rhs = pair.RHSType.UniqueType;
                    if (lhs.NameID != NamesCore.ResultType)
                    {
                        if (UpdateTypeOrder(variableTypeOrder, lhs, rhs))
                        {
                            updated = true;
                        }
                        if (UpdateTypeOrder(variableTypeOrder, rhs, lhs))
                        {
                            updated = true;
                        }
                    }
                }
            } while (updated);

            foreach (MathInfo key in variableTypeOrder.Keys.ToList())
            {
                if (variableTypeOrder[key] == 0)
                {
                    variableTypeOrder.Remove(key);
                }
            }

            HashSet<MathInfo> processed = new HashSet<MathInfo>();
            foreach (MathInfo key in this.settings.Values)
            {
                var unionIntersection = GetUnionIntersectionExpression(key, processed);
                while (unionIntersection != null)
                {
                    processed.Add(unionIntersection);
                    int setValue = 0;
                    foreach (MathInfo item in TypeFunctions.GetTypeVariables(unionIntersection))
                    {
                        if (variableTypeOrder.ContainsKey(item))
                        {
                            setValue = variableTypeOrder[item];
                        }
                    }
                    if (setValue > 0)
                    {
                        foreach (MathInfo item in TypeFunctions.GetTypeVariables(unionIntersection))
                        {
                            if (!variableTypeOrder.ContainsKey(item))
                            {
                                variableTypeOrder.Add(item, setValue);
                            }
                            else
                            {
                                variableTypeOrder[item] = setValue;
                            }
                        }
                    }
                    unionIntersection = GetUnionIntersectionExpression(key, processed);
                }
            }
            return variableTypeOrder;
        }

        /// <summary>
        /// Applies only when the first expression is a type variable. Its candidate order is the
        /// map order of the other side, raised to the largest member's order for a union or
        /// intersection, or set to 1 when the other side contains a function call. If that does not
        /// raise the current order, the highest order among the other side's variables is taken
        /// instead. Orders only increase.
        /// </summary>
        private static bool UpdateTypeOrder(Dictionary<MathInfo, int> variableTypeOrder, MathInfo expr1, MathInfo expr2)
        {
            bool updated = false;
            if (expr1.IsTypeVariable)
            {
                if (!variableTypeOrder.ContainsKey(expr1))
                {
                    variableTypeOrder.Add(expr1, 0);
                }

                int test = TypeFunctions.CalculateMapOrder(expr2);
                if (expr2.NameID == NamesCore.TypeIntersection || expr2.NameID == NamesCore.TypeUnion)
                {
                    foreach (var item in expr2)
                    {
                        int restTest = TypeFunctions.CalculateMapOrder(item);
                        if (restTest > test)
                        {
                            test = restTest;
                        }
                    }
                }
                else if (ContainsFunction(expr2))
                {
                    test = 1;
                }

                if (test > variableTypeOrder[expr1])
                {
                    updated = true;
                    variableTypeOrder[expr1] = test;
                }
                else
                {
                    foreach (MathInfo item in TypeFunctions.GetTypeVariables(expr2))
                    {
                        if (!variableTypeOrder.ContainsKey(item))
                        {
                            variableTypeOrder.Add(item, 0);
                        }
                        if (variableTypeOrder.ContainsKey(item) && variableTypeOrder[item] > variableTypeOrder[expr1])
                        {
                            updated = true;
                            variableTypeOrder[expr1] = variableTypeOrder[item];
                        }
                    }
                }
            }
            return updated;
        }

        private static bool ContainsFunction(MathInfo expr)
        {
            if (expr.IsFunction)
            {
                return true;
            }
            foreach (MathInfo item in expr)
            {
                if (ContainsFunction(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for any left side that is a ResultType node with exactly one parameter.
        /// </summary>
        private bool HasDotRInResultType(TermPair pair)
        {
            MathInfo lhs = pair.LHSType.UniqueType;
            return lhs.NameID == NamesCore.ResultType && lhs.ParameterCount == 1;
        }

        //since the equalities list can grow from the normal run, it is possible that the expression
        // ResultType(a)
        //can be replaced by another type instead of just ResultType(_).
        private bool RemoveResultTypeFromPair(TermPair pair)
        {
            bool result = false;

            MathInfo lhs = pair.LHSType.UniqueType;
            if (lhs.NameID == NamesCore.ResultType && lhs.ParameterCount == 1)
            {
                MathInfo resultType = lhs.Parameter(1);
                MathInfo? newLhs = TypeFunctions.EvaluateResultType(resultType);
                if (newLhs != null)
                {
                    if (!this.settings.ContainsKey(newLhs) && newLhs.IsTypeVariable && !TypeVariableProvider.IsDotGVariable(newLhs))
                    {
                        MathInfo rhs = pair.RHSType.UniqueType;
                        pairsList.RemovePair(pair);
                        MakeSetting(newLhs, rhs);
                        foreach (TermPair item in pairsList.Pairs.Where(item => item.Contains(newLhs)).ToList())
                        {
                            MakeSubstitutionsInTermPair(item);
                        }
                        result = true;
                    }
                    else
                    {
                        TermPairs.UpdatePairLHS(pair, newLhs, typeComparer);
                        result = true;
                    }
                }
            }
            return result;
        }

        //conditions with several instances become list settings,
        //conditions with a single instance become that instance
        //num_cmd -> list@reduced(list@instance(192, 218, 232), list@instance(4))
        private bool AddGenericTypesToSettings()
        {
            bool result = false;

            foreach (var condition in conditionList.Items.ToList())
            {
                var key = condition.Key;
                if (condition.TypeInstanceList.Count() > 0 && this.settings.Keys.Count(settingKey => settingKey.Contains(key)) == 0)
                {
                    MathInfo settingExpr;
                    if (condition.TypeInstanceList.Count() == 1)
                    {
                        settingExpr = condition.TypeInstanceList.First();
                    }
                    else
                    {
                        settingExpr = new MathInfo(NamesCode.List, condition.TypeInstanceList, null, Predefined.TypeType, typeComparer);
                    }
                    this.settings.Add(key, settingExpr);
                    conditionList.Remove(key);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Each generic type with neither a condition nor a setting receives a default; the return
        /// value says whether any did.
        /// </summary>
        private bool SetLeftoverVariablesToDefault()
        {
            HashSet<MathInfo> leftOverVariables = new HashSet<MathInfo>();

            foreach (var defined in this.genericTypes)
            {
                MathInfo uniqueType = defined.Value.UniqueType;
                if (conditionList.Get(uniqueType) == null)
                {
                    if (!settings.ContainsKey(uniqueType))
                    {
                        leftOverVariables.Add(uniqueType);
                    }
                }
            }

            foreach (var item in leftOverVariables)
            {
                this.settings.Add(item, GetDefaultValue(item));
            }

            return leftOverVariables.Count > 0;
        }

        /// <summary>
        /// The generic type's own DefaultValue is preferred, then a value from
        /// GetSettingDefaultValue, and finally Object.
        /// </summary>
        private MathInfo GetDefaultValue(MathInfo typeVariable)
        {
            if (genericTypes.TryGetValue(typeVariable, out GenericType generic) && generic.DefaultValue != null)
            {
                return generic.DefaultValue;
            }

            MathInfo? result = GetSettingDefaultValue(typeVariable);
            if (result != null)
            {
                return result;
            }

            return Predefined.TypeObject;
        }

        private MathInfo? GetSettingDefaultValue(MathInfo typeVariable)
        {
            foreach (var item in settings.Values)
            {
                MathInfo? result = SettingDefaultValue(typeVariable, item);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        private MathInfo? SettingDefaultValue(MathInfo typeVariable, MathInfo settingExpr)
        {
            if (settingExpr.NameID != NamesCore.TypeIntersection)
            {
                foreach (var item in settingExpr)
                {
                    MathInfo? result = SettingDefaultValue(typeVariable, item);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        private IEnumerable<MathInfo> GetLocationExpr(MathInfo expr)
        {
            if (expr.NameID == NamesCore.TypeLocation && expr.ParameterCount == 2)
            {
                yield return expr;
            }

            foreach (MathInfo item in expr)
            {
                foreach (MathInfo function in GetLocationExpr(item))
                {
                    yield return function;
                }
            }
        }

        /// <summary>
        /// Yields lazily one boolean Equal(key, value) per setting, with List names in the value
        /// renamed to TypeList.
        /// </summary>
        internal IEnumerable<MathInfo> EqualitySettingList(ITypeComparer typeComparer)
        {
            foreach (var key in settings)
            {
                yield return new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(key.Key, ConvertListsToTypeLists(key.Value), null, null, null), null, Predefined.TypeBool, typeComparer);
            }
        }

        //all lists are assumed to be type lists
        //don't modify the key though, I don't think it is possible so we just need to
        //modify the value expression.
        private MathInfo ConvertListsToTypeLists(MathInfo valueExpr)
        {
            MathInfo typeList = valueExpr.Rename(NamesCode.List, NamesTest.TypeList);
            if (typeList != null)
            {
                return typeList;
            }
            return valueExpr;
        }

        //all defined typeNodes should be True|False|{expr}|
        //{expr} = Domain({Array_var:T, Dot.V.1:T} ?? {expr}: {expr} -> {expr})
        //{expr} = Domain(({expr} ?? {expr}: {expr} -> {expr})
        //{expr} = Domain(T, expr: T -> T)
        //The result of ToSym is used at the top level to generate a tree that can be executed
        //see sym_typeInference.testDefined
        internal MathInfo ToSymInstanceList(ITypeComparer typeComparer)
        {
            MathInfo defined = new MathInfo(NamesCore.PlainList, this.conditionList.Items.Select(p => p.ToSym(typeComparer)), null, Predefined.TypeVoid, typeComparer);
            if (defined.ParameterCount > 0)
            {
                if (defined.ParameterCount == 1)
                {
                    defined = defined.Parameter(1);
                }
                MathInfo treeID = MathCommon.NewNameExpr("Instances:", typeComparer);
                return new MathInfo(NamesCore.Tree, MathCommon.GetParameters(treeID, defined, null, null, null), null, Predefined.TypeObject, typeComparer);
            }

            return null;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by the caller affect this instance.
        /// </summary>
        internal Dictionary<MathInfo, MathInfo> GetSettings()
        {
            return settings;
        }
    }
}
