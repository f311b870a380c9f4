using System;
using System.Collections.Generic;
using System.Linq;

using Pelvetro;

namespace Pelvetro.Engine
{
    class TypeVariableSolutionV45
    {
        public HashSet<MathInfo> MostGeneralVariables { get { return mostGeneralVariables; } }
        internal IEnumerable<TermPair> Pairs { get { return pairsList.Pairs; } }
        internal TermPairs OriginalPairsList { get; private set; }
        internal TypeInferenceConfig Config { get; private set; }
        internal MathInfo Expression { get; private set; }

        private readonly HashSet<MathInfo> variableList = new HashSet<MathInfo>();
        private readonly HashSet<MathInfo> mostGeneralVariables = new HashSet<MathInfo>();
        private readonly ITypeComparer typeComparer;
        private readonly TypeVariableProvider variableProvider;
        private readonly TypeConditionList conditionList = new TypeConditionList();
        private readonly Dictionary<MathInfo, MathInfo> settings = new Dictionary<MathInfo, MathInfo>();

        private readonly Dictionary<MathInfo, GenericType> genericTypes;
        private TermPairs pairsList;


        internal TypeVariableSolutionV45(DefinedTerms defined, TypeVariableProvider variableProvider, TypeInferenceConfig config, ITypeComparer typeComparer)
        {
            this.typeComparer = typeComparer;
            this.variableProvider = variableProvider;

            this.Expression = defined.Expression;
            this.genericTypes = defined.GenericTypes;

            this.Config = config;

            conditionList.Add(GetConditions(defined));
        }

        private IEnumerable<TypeCondition> GetConditions(DefinedTerms defined)
        {
            foreach (TermTypeInfo nxtTerm in defined.Values)
            {
                if (nxtTerm.Conditions != null)
                {
                    foreach (TypeCondition cond in nxtTerm.Conditions)
                    {
                        if (cond.TypeInstanceList.Count() > 0)
                            yield return cond;
                    }
                }
            }
        }

        internal TypeData GetData()
        {
            TypeData result = new TypeData();

            result.OriginalPairsList = this.OriginalPairsList;
            result.TypeVariableSettings = this.settings;
            result.ConditionList = this.conditionList;

            return result;
        }

        internal bool Build(DefinedTerms defined)
        {
#if DEBUG
            Logger.AddStatusFile("Before Build");
            Logger.Show(this.Expression, this.typeComparer, "this.Expression");
#endif
            BuildPairs(defined.Values, defined.RequiredDefinedType, typeComparer);

            BuildVariableList(defined.Values);

            pairsList.RemoveUnneededTermPairs();

#if DEBUG
            Logger.AddStatusFile("Before Build after initialize");
            Logger.Show(Pairs, "Pairs", typeComparer);
#endif

            ExecuteFunctionsInConditions();

            BuildMostGeneralVariableList();

            if (Config.Done(TypeInferenceProcessing.TermPairs))
                return false;

            if (RefineSingleInstanceGenericTypes())
            {
#if DEBUG
                Logger.AddStatusFile("Refine Single Instances");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
                Logger.Show(conditionList.Items, "conditionList", typeComparer);
#endif
                if (Config.Done())
                    return false;
            }

            if (RefineMultipleExplicit())
            {
#if DEBUG
                Logger.AddStatusFile("Refine Multiple Ext");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
                Logger.Show(conditionList.Items, "conditionList", typeComparer);
#endif
                if (Config.Done())
                    return false;
            }

            if (pairsList.SimplifyTermPairs(typeComparer))
            {
                Config.Step();
                if (Config.Done())
                    return false;
#if DEBUG
                Logger.AddStatusFile("Refine Intersect Union in Term Pairs");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
                Logger.Show(conditionList.Items, "conditionList", typeComparer);
#endif
            }

            if (pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer))
            {
#if DEBUG
                Logger.AddStatusFile("Refine Compund TermPairs");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
                Logger.Show(conditionList.Items, "conditionList", typeComparer);
#endif
                if (Config.Done())
                    return false;
            }

            if (RefineObjectOrder())
            {
#if DEBUG
                Logger.AddStatusFile("Refine Object Order");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
                Logger.Show(conditionList.Items, "conditionList", typeComparer);
#endif
                if (Config.Done())
                    return false;
            }

            if (Config.Done(TypeInferenceProcessing.RefineOrder))
                return false;

            ProcessTermPairs();

            if (Config.Done())
                return false;

            if (Config.Done(TypeInferenceProcessing.RefineTermPairs))
                return false;

            while (ExecuteFunctionsInSettings())
            {
#if DEBUG
                Logger.ShowDotU = true;
                Logger.AddStatusFile("Execute Functions");
                Logger.Show(settings, "settings", typeComparer);
                Logger.Show(pairsList.Pairs, "pairsList", typeComparer);
#endif

                if (Config.Done())
                    return false;

                MakeSubstitutionsInTermPairs();

                ProcessTermPairs();

                if (Config.Done())
                    return false;
            }

            if (ExecuteFunctionsInSettings(true))
            {
                if (Config.Done())
                    return false;

#if DEBUG
                Logger.AddStatusFile("Execute All Functions");
                Logger.Show(settings, "settings", typeComparer);
                Logger.Show(pairsList.Pairs, "pairsList", typeComparer);
#endif
                MakeSubstitutionsInTermPairs();

                ProcessTermPairs();

                if (Config.Done())
                    return false;
            }

            if (Config.Done(TypeInferenceProcessing.RefineTermPairs2))
                return false;

            RefinePartialSolutions();

            if (Config.Done ())
                return false;

            if (pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer))
            {
#if DEBUG
                Logger.AddStatusFile("Refine Compound Term Pairs B");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
                Logger.Show(conditionList.Items, "conditionList", typeComparer);
#endif
                if (Config.Done())
                    return false;
            }

#if DEBUG
            Logger.AddStatusFile("Term Pairs after Remainder Build");
            Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
            Logger.Show(settings, "settings", typeComparer);
#endif

            if (BuildTypeVariableEqualities())
            {
#if DEBUG
                Logger.AddStatusFile("Type Variable Equalities");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
#endif
                if (Config.Done())
                    return false;
            }

            SetLeftoverVariablesToDefault();

            MakeSubstitutions();

            MakeSubstitutionInConditions();

            if (Config.Done())
                return false;

            if (AddGenericTypesToSettings())
            {

#if DEBUG
                Logger.AddStatusFile("Add Generic Types");
                Logger.Show(this.Expression, "this.Expression");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
#endif

                MakeSubstitutions();

                if (Config.Done())
                    return false;
            }

            if (SetLeftoverVariablesToDefault())
            {
#if DEBUG
                Logger.AddStatusFile("Set Leftover Variables to Default");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
#endif

                MakeSubstitutions();
            }

#if DEBUG
            Logger.AddStatusFile("Evaluate Union and Intersection");
            Logger.Show(this.Expression, this.typeComparer, "this.Expression");
            Logger.Show(conditionList.Items, "conditionList.Items", typeComparer);
            Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
            Logger.Show(settings, "settings", typeComparer);
#endif

            EvaluateUnionAndIntersectionInSettings();

#if DEBUG
            Logger.AddStatusFile("Result");
            Logger.Show(this.Expression, this.typeComparer, "this.Expression");
            Logger.Show(conditionList.Items, "conditionList.Items", typeComparer);
            Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
            Logger.Show(settings, "settings", typeComparer);
#endif
            conditionList.Clear();
            pairsList.Clear();

            if (Config.Done(TypeInferenceProcessing.RefineTermPairs3))
                return false;

            return true;
        }

        private void ProcessTermPairs()
        {
            bool change;

            do
            {
                change = false;

                if (BuildEqualitiesFromPairs())
                {
#if DEBUG
                    Logger.AddStatusFile("Build Equailities from TermPairs");
                    Logger.Show(this.Expression, this.typeComparer, "this.Expression");
                    Logger.Show(settings, "settings", typeComparer);
                    Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
#endif
                    change = true;

                    if (Config.Done())
                        break;
                }

                if (RemoveTermPairs())
                {
#if DEBUG
                    Logger.AddStatusFile("Remove TermPairs");
                    Logger.Show(this.Expression, this.typeComparer, "this.Expression");
                    Logger.Show(settings, "settings", typeComparer);
                    Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
#endif
                    change = true;

                    if (Config.Done())
                        break;
                }

                if (RefineSettings())
                {
#if DEBUG
                    Logger.AddStatusFile("Refine Settings");
                    Logger.Show(this.Expression, this.typeComparer, "this.Expression");
                    Logger.Show(settings, "settings", typeComparer);
                    Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
#endif
                    change = true;

                    if (Config.Done())
                        break;
                }

                if (RemoveResultType())
                {
#if DEBUG
                    Logger.AddStatusFile("Remove Result Type");
                    Logger.Show(this.Expression, this.typeComparer, "this.Expression");
                    Logger.Show(settings, "settings", typeComparer);
                    Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
#endif
                    change = true;

                    if (Config.Done())
                        break;
                }

            } while (change && (Config.Limits.OrderSubstitutionCount < TypeInferencerLimits.MaxOrderSubstitution));

            if (!Config.Done())
            {
                MakeSubstitutions();
#if DEBUG
                Logger.AddStatusFile("After Make Substitutions");
                Logger.Show(conditionList.Items, "conditionList.Items", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
#endif

                MakeSubstitutionInConditions();
            }
        }

        private void ExecuteFunctionsInConditions()
        {
            Dictionary<MathInfo, MathInfo> resultDict = null;

            foreach (TypeCondition cond in conditionList.Items)
            {
                foreach (MathInfo expr in cond.TypeInstanceList)
                {
                    foreach (MathInfo func in GetFunctionExpressions(expr))
                    {
                        if (resultDict == null || !resultDict.ContainsKey(func))
                        {
                            MathInfo result = ExecuteFunction(func, true);
                            if (result != null)
                            {
                                if (resultDict == null)
                                    resultDict = new Dictionary<MathInfo, MathInfo>();
                                resultDict.Add(func, result);
                            }
                        }
                    }
                }
                if (resultDict != null)
                {
                    foreach (var entry in resultDict)
                    {
                        cond.MakeSubstitutions(entry.Key, entry.Value);
                    }
                }
            }
        }

        private IEnumerable<MathInfo> GetFunctionExpressions(MathInfo expr)
        {
            if (expr.IsFunction)
                yield return expr;
            else
            {
                foreach (MathInfo nxtParam in expr.Parameters)
                {
                    foreach (MathInfo func in GetFunctionExpressions (nxtParam))
                    {
                        yield return func;
                    }
                }
            }
        }

        private bool ExecuteFunctionsInSettings(bool executeAll = false)
        {
            bool result = false;
            HashSet<MathInfo> functionList = new HashSet<MathInfo>(GetFunctionExpressions());

            foreach (MathInfo func in functionList)
            {
                if (executeAll || CanExecuteFunction(func))
                {
                    MathInfo functionResult = ExecuteFunction(func, false);
                    if (functionResult != null)
                    {
                        ReplaceFunctionExpression(func, functionResult);
                        result = true;
                    }
                    else
                        ReplaceFunctionExpression(func, Predefined.TypeError);
                }
            }

            if (result)
                Config.Step();

            return result;
        }

        private IEnumerable<MathInfo> GetFunctionExpressions()
        {
            foreach (MathInfo expr in settings.Values)
            {
                foreach (MathInfo func in GetFunctionExpression(expr))
                    yield return func;
            }
        }

        private IEnumerable<MathInfo> GetFunctionExpression(MathInfo setting)
        {
            foreach (MathInfo param in setting)
            {
                foreach (MathInfo func in GetFunctionExpression(param))
                    yield return func;
            }
            if (setting.IsFunction)
                yield return setting;
        }

        private bool CanExecuteFunction (MathInfo functionExpression)
        {
            if (functionExpression == null)
                return false;

            foreach (MathInfo typeVariable in new HashSet<MathInfo>(TypeFunctions.GetTypeVariables(functionExpression)))
            {
                if (TermPairsContains (typeVariable))
                    return false;
            }

            return true;
        }

        private bool TermPairsContains (MathInfo typeVariable, bool ignoreResultType = false)
        {
            foreach (TermPair pair in pairsList.Pairs)
            {
                MathInfo lhsUnique = pair.LHSType.UniqueType;
                if (!ignoreResultType || lhsUnique.NameID != NamesCore.ResultType)
                {
                    if (lhsUnique.Contains(typeVariable))
                        return true;

                    MathInfo rhsUnique = pair.RHSType.UniqueType;
                    if (rhsUnique.Contains (typeVariable))
                        return true;
                }
            }

            return false;
        }

        private MathInfo ExecuteFunction(MathInfo functionExpression, bool fixedOnly)
        {
            functionExpression = functionExpression.ReplaceMatching(Predefined.CoreDeclarationPlaceholder,
                typeComparer.Declarations);

#if DEBUG
            Logger.AddStatusFile("Execute Function: " + functionExpression.ToString());
#endif

            MathInfo functionResult = typeComparer.ExecuteFunction(functionExpression.NameID,
                functionExpression.Parameters, null);

#if DEBUG
            Logger.AddStatusFile("Function Result: " + (functionResult == null ? "<null>" : functionResult.ToString()));
#endif

            return functionResult;
        }

        private void MakeSubstitutionsInTermPairs()
        {
            foreach (MathInfo key in settings.Keys)
            {
                MathInfo setEpr = settings[key];
                if (!ContainsFunction(setEpr))
                {
                        MakeSubstitutionInPairs(key, setEpr);
                }
            }
        }

        private void ReplaceFunctionExpression(MathInfo functionExpression, MathInfo functionResult)
        {
            foreach (MathInfo key in settings.Keys.ToList ())
            {
                MathInfo newValue = settings[key].ReplaceMatching(functionExpression, functionResult);
                if (newValue != settings[key])
                    UpdateSetting(key, newValue);
            }
        }

        private void BuildMostGeneralVariableList()
        {
            int mostGeneralCount;
            do
            {
                mostGeneralCount = mostGeneralVariables.Count;

                foreach (TermPair nxtPair in pairsList.Pairs)
                {
                    MathInfo lhsRoot = nxtPair.LHSType.UniqueType;
                    MathInfo rhsRoot = nxtPair.RHSType.UniqueType;

                    if (TypeVariableProvider.IsDotUVariable(lhsRoot))
                    {
                        mostGeneralVariables.Add(lhsRoot);
                        if (TypeVariableProvider.IsDotVVariable(rhsRoot))
                            mostGeneralVariables.Add(rhsRoot);
                    }

                    if (mostGeneralVariables.Contains(lhsRoot) && TypeVariableProvider.IsDotVVariable(rhsRoot))
                        mostGeneralVariables.Add(rhsRoot);
                }
            } while (mostGeneralVariables.Count > mostGeneralCount);
        }

        private bool BuildEqualitiesFromPairs()
        {
            bool found = false;

            if (pairsList.SimplifyTermPairs(typeComparer))
            {
                found = true;

                if (Config.Done())
                    return true;
            }
#if DEBUG
            Logger.AddStatusFile("Simpify TermPairs");
            Logger.Show(Pairs, "Pairs", typeComparer);
#endif

            if (MoveEqualityPairsToSettings())
            {
                found = true;

                if (Config.Done())
                    return true;
            }

#if DEBUG
            Logger.AddStatusFile("Build Equals Pairs");
            Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
            Logger.Show(settings, "settings", typeComparer);
#endif

            if (pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer))
            {
#if DEBUG
                Logger.AddStatusFile("Refine Compound Term Pairs");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
                Logger.Show(conditionList.Items, "conditionList", typeComparer);
#endif
                found = true;
                if (Config.Done())
                    return true;
            }

            if (BuildBothSideEqualities())
            {
                pairsList.RemoveUnneededTermPairs();

#if DEBUG
                Logger.AddStatusFile("Build Both-Side Equalities found");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
#endif
                found = true;

                if (Config.Done())
                    return true;
            }

            if (BuildLeftOnlyEqualities())
            {
#if DEBUG
                Logger.AddStatusFile("Build Left Equalities");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
#endif
                found = true;

                if (Config.Done())
                    return true;
            }

            if (BuildRightEqualities())
            {
#if DEBUG
                Logger.AddStatusFile("Build Right Equalities");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
#endif
                found = true;

                if (Config.Done())
                    return true;
            }

            if (DiscardRightSideDotUPairs())
            {
#if DEBUG
                Logger.AddStatusFile("Discard Right Side DotU Pairs");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
#endif
                found = true;

                if (Config.Done())
                    return true;
            }


            if (BuildTypeVariableEqualities())
            {
                found = true;

#if DEBUG
                Logger.AddStatusFile("Type Variable Equalities found");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
#endif

                if (Config.Done())
                    return true;
            }

            if (FlipDotUSettings())
            {
#if DEBUG
                Logger.AddStatusFile("FlipDotUSettings");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
#endif

                found = true;
                if (Config.Done())
                    return true;
            }

            return found;
        }

        private bool DiscardRightSideDotUPairs()
        {
            bool result = false;
            foreach (TermPair pair in pairsList.Pairs.Where(pair => TypeVariableProvider.IsDotUVariable(pair.RHSType.UniqueType)).ToList())
            {
                pairsList.RemovePair(pair);
                result = true;
            }

            return result;
        }


        private bool MoveEqualityPairsToSettings()
        {
            bool change = false;

            foreach (TermPair nxtPair in pairsList.Pairs.Where(pair => pair.Equality).ToList ())
            {

                if (nxtPair.LHSType.UniqueType.NameID == NamesCore.ResultType)
                    continue;

                if (TypeVariableProvider.IsDotGVariable(nxtPair.LHSType.UniqueType))
                    continue;

                pairsList.RemovePair(nxtPair);

                settings.Add(nxtPair.LHSType.UniqueType, nxtPair.RHSType.UniqueType);
                change = true;
            }

            if (change)
                Config.Step();

            return change;
        }

        private bool IsValidInstance(MathInfo intersection, MathInfo typeVariable, MathInfo instance)
        {
            // intersection: expression with intersection
            // typeVariable: typeVariable which should be replaced in the condition
            // instance: type which should be used to replace the instance in the condition

            MathInfo newIntersection = intersection.ReplaceMatching(typeVariable, instance);

            HashSet<MathInfo> variableList = new HashSet<MathInfo>(TypeFunctions.GetTypeVariables(newIntersection));

            if (variableList.Count == 0)
            {
                if (newIntersection.NameID == NamesCore.TypeIntersection && newIntersection.ParameterCount >= 2)
                {
                    MathInfo eval = typeComparer.EvaluateType(newIntersection);

                    return eval != null && (eval.NameID != NamesTypes.Null);
                }
                else
                    return false;

            }
            else
            {
                foreach (MathInfo variable in variableList)
                {
                    foreach (MathInfo condInstance in conditionList.Get(variable).TypeInstanceList)
                    {
                        if (IsValidInstance(newIntersection, variable, condInstance))
                            return true;
                    }
                }
            }

            return false;
        }

        private bool RefineSettings()
        {
            bool result = false;

            if (RefineResultTypePairs())
            {
#if DEBUG
                Logger.AddStatusFile("Result Type");
                Logger.Show(this.Expression, typeComparer, "this.Expression");
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                Logger.Show(settings, "settings", typeComparer);
#endif
                result = true;

                if (Config.Done())
                    return result;

                if (MakeSubstitutions())
                {
#if DEBUG
                    Logger.AddStatusFile("Simplify Result Type");
                    Logger.Show(this.Expression, typeComparer, "this.Expression");
                    Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
                    Logger.Show(settings, "settings", typeComparer);
#endif

                    if (Config.Done())
                        return result;
                }
            }

            if (SimplifySettings())
            {
                result = true;

                if (Config.Done())
                    return result;
            }

            while (MakeSubstitutions())
            {
#if DEBUG
                Logger.AddStatusFile("Make Substitutions");
                Logger.Show(this.Expression, typeComparer, "this.Expression");
                Logger.Show(settings, "settings", typeComparer);
                Logger.Show(conditionList.Items, "conditionList", typeComparer);
                Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
#endif
                result = true;

                if (Config.Done())
                    return result;

                if (SimplifySettings())
                {
#if DEBUG
                    Logger.AddStatusFile("Simplify Settings");
                    Logger.Show(this.Expression, typeComparer, "this.Expression");
                    Logger.Show(settings, "settings", typeComparer);
#endif

                    if (Config.Done())
                        return result;
                }
            }

            if (RefineIntersectionAndUnionInSettings())
            {
#if DEBUG
                Logger.AddStatusFile("Refine Intersection and Union in Setting");
                Logger.Show(this.Expression, typeComparer, "this.Expression");
                Logger.Show(settings, "settings", typeComparer);
                Logger.Show(conditionList.Items, "conditionList", typeComparer);
                Logger.Show(pairsList.Pairs, "pairsList", typeComparer);
#endif
                result = true;

                if (Config.Done())
                    return true;

                if (SimplifySettings())
                {
#if DEBUG
                    Logger.AddStatusFile("Simplify Settings");
                    Logger.Show(this.Expression, typeComparer, "this.Expression");
                    Logger.Show(settings, "settings", typeComparer);
#endif

                    if (Config.Done())
                        return true;
                }

                if (MakeSubstitutions())
                {
#if DEBUG
                    Logger.AddStatusFile("Make Substitutions");
                    Logger.Show(this.Expression, typeComparer, "this.Expression");
                    Logger.Show(settings, "settings", typeComparer);
                    Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
#endif

                    if (Config.Done())
                        return true;
                }


            }

            return result;
        }

        private void MakeSubstitutionInConditions()
        {
            HashSet<MathInfo> substitutions = new HashSet<MathInfo>();

            foreach (TypeCondition cond in conditionList.Items)
            {
                foreach (MathInfo condExpr in cond.TypeInstanceList)
                {
                    foreach (MathInfo typeVar in TypeFunctions.GetTypeVariables(condExpr))
                    {
                        if (settings.ContainsKey(typeVar))
                            substitutions.Add(typeVar);
                    }
                }
            }

            foreach (MathInfo typeVar in substitutions)
            {
                foreach (TypeCondition cond in conditionList.Items)
                {
                    cond.MakeSubstitutions(typeVar, settings[typeVar]);
                }
            }
        }

        private bool RemoveTermPairs()
        {
            bool change = pairsList.RemoveUnneededTermPairs();

            HashSet<MathInfo> settingVarList = new HashSet<MathInfo>();

            foreach (MathInfo key in settings.Keys)
            {
                if (ContainsFunction(settings[key]))
                    continue;

                if (TypeVariableProvider.IsDotUVariable(key))
                    settingVarList.Add(key);
                else if (TypeVariableProvider.IsDotVVariable(key))
                    settingVarList.Add(key);
                else if (TypeVariableProvider.IsDotRVariable(key))
                    settingVarList.Add(key);
            }

            Queue<TermPair> pairQueue = new Queue<TermPair>(pairsList.Pairs);
            while (pairQueue.Count > 0)
            {
                TermPair nxtPair = pairQueue.Dequeue();

                if (CanRemovePair(nxtPair, settingVarList))
                {
                    pairsList.RemovePair(nxtPair);
                    change = true;
                }
            }

            if (change)
                Config.Step();

            return change;
        }

        private bool CanRemovePair(TermPair pair, HashSet<MathInfo> settingVarList)
        {
            MathInfo lhsRoot = pair.LHSType.UniqueType;
            MathInfo rhsRoot = pair.RHSType.UniqueType;

            if (lhsRoot.NameID == NamesCore.ResultType)
                return false;

            if (settingVarList.Contains(lhsRoot) || settingVarList.Contains(rhsRoot))
                return true;

            return false;
        }

        private void RefinePartialSolutions()
        {
#if DEBUG
            Logger.AddStatusFile("Refine Partial Solutions 123");
            Logger.Show(settings, "settings", typeComparer);
            Logger.Show(conditionList, "conditionList", typeComparer);
#endif
            Dictionary<MathInfo, HashSet<MathInfo>> valueList = new Dictionary<MathInfo, HashSet<MathInfo>>();
            Dictionary<TypeVariableSet, List<TypePartialSolution>> solutionSetList = new Dictionary<TypeVariableSet, List<TypePartialSolution>>();

            foreach (TypeVariableSet nxtSet in TypeVariableSets())
            {
                if (Config.Done())
                    break;

                int lowestInconsistency = int.MaxValue;

#if DEBUG
                Logger.AddStatusFile("Type Variable Set");

                Logger.Show(nxtSet, "nxtSet", typeComparer);
#endif
                TypePartialSolution baseSolution = new TypePartialSolution(nxtSet, settings.Values, pairsList, typeComparer);

                foreach (MathInfo nxtInstance in nxtSet.TypeSetInstances())
                {
                    if (Config.Done())
                        break;

                    TypePartialSolution nxtSolution = new TypePartialSolution(baseSolution, nxtInstance);

#if DEBUG
                    Logger.AddStatusFile("Partial Solution");
                    Logger.Show(nxtSolution, "nxtSolution", typeComparer);
#endif

                    if (nxtSolution.Inconsistencies > lowestInconsistency)
                        continue;

                    if (!solutionSetList.ContainsKey(nxtSet))
                        solutionSetList.Add(nxtSet, new List<TypePartialSolution>());

                    if (nxtSolution.Inconsistencies < lowestInconsistency)
                    {
                        lowestInconsistency = nxtSolution.Inconsistencies;
                        solutionSetList[nxtSet].Clear();
                    }

                    if (nxtSolution.Inconsistencies == 0 || solutionSetList[nxtSet].Count == 0)
                    {
#if DEBUG
                        Logger.AddStatusFile("Add Solution");
                        Logger.Show(nxtSolution, "nxtSolution", typeComparer);
#endif
                        solutionSetList[nxtSet].Add(nxtSolution);
                    }
                }
            }

            foreach (List<TypePartialSolution> solutionSet in solutionSetList.Values)
            {
                foreach (TypePartialSolution solution in solutionSet)
                {
                    foreach (MathInfo typeVariable in solution.Solution.Keys)
                    {
                        if (!valueList.ContainsKey(typeVariable))
                            valueList.Add(typeVariable, new HashSet<MathInfo>());

                        MathInfo nxtResult = solution.Solution[typeVariable];
                        if (nxtResult != null)
                        {
                            if (nxtResult.NameID == NamesCode.List)
                            {
                                foreach (MathInfo nxtParam in nxtResult)
                                {
                                    valueList[typeVariable].Add(nxtParam);
                                }
                            }
                            else
                                valueList[typeVariable].Add(nxtResult);
                        }
                    }
                }
            }

            foreach (MathInfo nxtKey in valueList.Keys.OrderByDescending(key => key.Nodes).ThenBy (key => MathCommon.NameList.GetName(key.NameID)))
            {
                MathInfo result = null;
                HashSet<MathInfo> valueStgList = valueList[nxtKey];

                if (valueStgList.Count == 1)
                    result = valueStgList.First();
                else if (valueStgList.Count > 1)
                    result = new MathInfo(NamesCode.List, valueStgList, null, Predefined.TypeType, typeComparer);

                if (result != null)
                {
#if DEBUG
                    Logger.AddStatusFile("Partial Setting: " + nxtKey.ToString());
                    Logger.Show(result, "result", typeComparer);
#endif

                    MakeSettingSubstitutions(nxtKey, result);

                    if (nxtKey.IsTypeVariable || nxtKey.NameID == NamesCore.TypeLocation)
                        settings.Add(nxtKey, result);

                    foreach (TermPair nxtPair in pairsList.Pairs.Where(nxtPair => nxtPair.Contains(nxtKey)).ToList ())
                    {
                        this.MakeSubstitutionsInTermPair(nxtPair);
                    }

#if DEBUG
                    Logger.AddStatusFile("Complete Setting: " + nxtKey.ToString());
                    Logger.Show(result, typeComparer);
#endif
                }
            }
        }

        private int KeyOrder(MathInfo key)
        {
            int result = key.NameID;

            foreach (MathInfo nxtParam in key)
            {
                result += KeyOrder(nxtParam);
            }

            return result;
        }

        private IEnumerable<TypeVariableSet> TypeVariableSets()
        {
            HashSet<MathInfo> remainingVariables = new HashSet<MathInfo>();

            foreach (MathInfo typeVariable in variableList)
            {
                if (!TypeVariableProvider.IsDotVVariable(typeVariable) && !TypeVariableProvider.IsDotUVariable(typeVariable))
                    remainingVariables.Add(typeVariable);
            }

            MathInfo nxtRemainingVariable = remainingVariables.FirstOrDefault();
            while (nxtRemainingVariable != null)
            {
                if (Config.Done())
                    break;

                TypeVariableSet nxtSet = new TypeVariableSet(nxtRemainingVariable, settings.Values,
                    pairsList.Pairs, conditionList, typeComparer);
                nxtSet.UpdateVariableList(remainingVariables);

#if DEBUG
                Logger.AddStatusFile("Type Variable Set");
                Logger.Show(nxtSet, "nxtSet", typeComparer);
                Logger.Show(remainingVariables.ToList(), "remainingVariables", typeComparer);
#endif

                yield return nxtSet;

                remainingVariables.Remove(nxtRemainingVariable);
                foreach (MathInfo nxtVariable in nxtSet.TypeVariableList)
                    remainingVariables.Remove(nxtVariable);

                nxtRemainingVariable = remainingVariables.FirstOrDefault();
            }
        }


        private bool RefineIntersectionAndUnionInSettings()
        {
            HashSet<MathInfo> excludedVariables = BuildExcludedVariables();
            HashSet<MathInfo> processedIntersectionUnion = new HashSet<MathInfo>();
            bool change = false;

            foreach (MathInfo key in settings.Keys.ToList ())
            {
                bool mostGeneralVariable = mostGeneralVariables.Contains(key);

                MathInfo processExpr = GetUnionIntersectionExpression(settings[key], processedIntersectionUnion);
                while (processExpr != null)
                {
                    processedIntersectionUnion.Add(processExpr);

                    if (ExcludedExpression(processExpr, excludedVariables) && !OrderInconsistent (processExpr))
                    {

#if DEBUG
                        Logger.AddStatusFile("Excluded Expression");
                        Logger.Show(processExpr, typeComparer, "processExpr");
#endif

                        processExpr = GetUnionIntersectionExpression(settings[key], processedIntersectionUnion);
                        continue;
                    }

                    if (processExpr.NameID == NamesCore.TypeIntersection)
                    {
#if DEBUG
                        Logger.AddStatusFile("Process Intersection");
                        Logger.Show(processExpr, typeComparer, "processExpr");
#endif

                        SplitIntersectionNew splitter = new SplitIntersectionNew(processExpr, mostGeneralVariable, settings,
                            conditionList, typeComparer);

#if DEBUG
                        Logger.AddStatusFile("Process Intersection Result");

                        if (splitter.NewSettingExpr != null)
                        {
                            foreach (TermPair nxtPair in splitter.TypeVariables.Select(variable => splitter.MakePair(variable, typeComparer)))
                            {
                                Logger.Show(nxtPair.LHSType.UniqueType, typeComparer, "nxtPair.LHSType.UniqueType");
                                Logger.Show(nxtPair.RHSType.UniqueType, typeComparer, "nxtPair.RHSType.UniqueType");
                            }
                        }

                        Logger.Show(splitter.NewSettingExpr, typeComparer, "splitter.NewSettingExpr");
#endif

                        if (splitter.NewSettingExpr != null)
                        {
                            MakeSplit(splitter);
                            change = true;

                            processExpr = GetUnionIntersectionExpression(settings[key], processedIntersectionUnion);

                            Config.Step();
                            if (Config.Done())
                                break;

                            continue;
                        }

                    }
                    else if (processExpr.NameID == NamesCore.TypeUnion)
                    {
#if DEBUG
                        Logger.AddStatusFile("Process Union");
                        Logger.Show(processExpr, typeComparer, "processExpr");
#endif

                        SplitUnionNew splitter = new SplitUnionNew(processExpr, mostGeneralVariable, settings,
                            conditionList, typeComparer);

#if DEBUG
                        Logger.AddStatusFile("Process Union Result");

                        if (splitter.NewSettingExpr != null)
                        {
                            foreach (TermPair nxtPair in splitter.TypeVariables.Select(variable => splitter.MakePair(variable, typeComparer)))
                            {
                                Logger.Show(nxtPair.LHSType.UniqueType, typeComparer, "nxtPair.LHSType.UniqueType");
                                Logger.Show(nxtPair.RHSType.UniqueType, typeComparer, "nxtPair.RHSType.UniqueType");
                            }
                        }
                        Logger.Show(splitter.NewSettingExpr, typeComparer, "splitter.NewSettingExpr");
#endif
                        if (splitter.NewSettingExpr != null)
                        {
                            if (ShouldMakeUnionSplit(splitter))
                            {
                                MakeSplit(splitter);
                                change = true;

                                processExpr = GetUnionIntersectionExpression(settings[key], processedIntersectionUnion);

                                Config.Step();
                                if (Config.Done())
                                    break;

                                continue;
                            }
                        }
                    }

                    processedIntersectionUnion.Add(processExpr);
                    processExpr = GetUnionIntersectionExpression(settings[key], processedIntersectionUnion);
                }

                if (Config.Done())
                    break;
            }

            return change;
        }

        private bool OrderInconsistent(MathInfo unionIntersection)
        {
            int order = -1;

            foreach (MathInfo p in unionIntersection)
            {
                int pOrder = TypeFunctions.CalculateMapOrder(p);

                if (order < 0)
                    order = pOrder;
                else if (pOrder != order)
                    return true;
            }

            return false;

        }

        private MathInfo GetUnionIntersectionExpression(MathInfo expr, HashSet<MathInfo> processed)
        {
            foreach (MathInfo p in expr)
            {
                MathInfo result = GetUnionIntersectionExpression(p, processed);
                if (result != null)
                    return result;
            }

            if (expr.NameID == NamesCore.TypeIntersection || expr.NameID == NamesCore.TypeUnion)
            {
                if (!processed.Contains(expr))
                    return expr;
            }

            return null;
        }

        private bool ExcludedExpression(MathInfo expr, HashSet<MathInfo> excludedVariables)
        {
            if (expr == null)
                return false;

            int order = -1;
            foreach (MathInfo p in expr.Parameters)
            {
                int pOrder = TypeFunctions.CalculateMapOrder(p);
                if (order < 0)
                    order = pOrder;
                else if (order != pOrder)
                    return false;
            }

            foreach (MathInfo nxtVariable in excludedVariables)
            {
                if (expr.Contains(nxtVariable))
                    return true;
            }

            return false;
        }

        private HashSet<MathInfo> BuildExcludedVariables()
        {
            HashSet<MathInfo> result = new HashSet<MathInfo>();

            foreach (TermPair pair in pairsList.Pairs)
            {
                if (pair.LHSType.UniqueType.NameID == NamesCore.ResultType &&
                    pair.LHSType.UniqueType.ParameterCount == 1)
                {
                    result.Add(pair.LHSType.UniqueType.Parameter(1));
                }
            }

            return result;
        }

        private bool ShouldMakeUnionSplit(SplitUnionIntersectionNewBase split)
        {
            int maxOrder = TypeFunctions.CalculateMapOrder(split.NewSettingExpr);
            foreach (MathInfo nxtVar in split.TypeVariables)
                maxOrder = Math.Max(maxOrder, TypeFunctions.CalculateMapOrder(nxtVar));

            if (maxOrder > 0)
                return true;

            if (TermPairsContains(split.NewSettingExpr, true))
                return false;

            foreach (MathInfo nxtVar in split.TypeVariables)
            {
                if (TermPairsContains(nxtVar, true))
                    return false;
            }

            return true;
        }

        private bool MakeSplit(SplitUnionIntersectionNewBase split)
        {
#if DEBUG
            Logger.AddStatusFile("MakeSplit");
            Logger.Show(split.NewSettingExpr, this.typeComparer, "split.NewSettingExpr");

            Logger.AddStatusFile("New TermPairs");
#endif
            List<TermPair> termPairList = new List<TermPair>();

            foreach (MathInfo nxtTypeVariable in split.TypeVariables)
            {
#if DEBUG
                Logger.Show(nxtTypeVariable, this.typeComparer, "nxtTypeVariable");
#endif
                TermPair tp = split.MakePair(nxtTypeVariable, typeComparer);
                termPairList.Add(tp);

#if DEBUG
                Logger.Show(tp.LHSType.UniqueType, this.typeComparer, "tp.LHSType.UniqueType");
                Logger.Show(tp.RHSType.UniqueType, this.typeComparer, "tp.RHSType.UniqueType");
#endif
            }

#if DEBUG
            Logger.AddStatusFile("New Settings");
#endif
            foreach (TermPair nxtPair in termPairList)
            {
                pairsList.AddPair(nxtPair);
            }

            foreach (MathInfo key in settings.Keys.ToList ())
            {
                MathInfo newSetting = settings[key].ReplaceMatching(split.ProcessExpr, split.NewSettingExpr);
                UpdateSetting(key, newSetting);

#if DEBUG
                Logger.Show(key, typeComparer, "key");
                Logger.Show(newSetting, typeComparer, "newSetting");
#endif
            }

            return true;
        }

        private void UpdateSetting(MathInfo key, MathInfo value)
        {
            if (value.Nodes > TypeInferencerLimits.MaxNodeSize)
                value = Predefined.TypeError;

            settings[key] = value;
        }

        private bool RefineMultipleExplicit()
        {
            bool result = false;
            foreach (var term in genericTypes)
            {
                if (TypeVariableProvider.IsDotUVariable(term.Value.UniqueType) || TypeVariableProvider.IsDotVVariable(term.Value.UniqueType))
                {
                    if (RefineMultipleExplicitRight(term.Value))
                        result = true;

                    if (RefineMultipleExplicitLeft(term.Value))
                        result = true;
                }
            }

            return result;
        }

        private bool RefineMultipleExplicitLeft(GenericType typeVariable)
        {
            List<TermPair> pairList = null;
            foreach (TermPair term in pairsList.Pairs)
            {
                if (typeVariable.UniqueType.IsSameAs(term.RHSType.UniqueType) && term.LHSType.Category == TypeCategory.ExplicitType)
                {
                    if (pairList == null)
                        pairList = new List<TermPair>();
                    pairList.Add(term);
                }
            }

            if (pairList != null && pairList.Count > 1)
            {
                MathInfo newType = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(
                    new MathInfo(NamesCore.TypeUnion, pairList.Select(p => p.LHSType.UniqueType), null,
                    Predefined.TypeType, typeComparer), typeComparer);

                if (newType != null && !newType.IsSameAs(Predefined.TypeNull))
                {
                    for (var i = 0; i < pairList.Count; i++)
                    {
                        TermPair pair = pairList[i];
                        if (i == 0)
                        {
                            DefinedType newDefined = new DefinedType(newType, typeComparer);
                            newDefined.InitializeUniqueTypes();

                            pair.ReplaceLHSType(newDefined);
                        }
                        else
                            pairsList.RemovePair(pair);
                    }
                }
                return true;
            }

            return false;
        }

        private bool RefineMultipleExplicitRight(GenericType typeVariable)
        {
            List<TermPair> pairList = null;
            foreach (TermPair term in pairsList.Pairs)
            {
                if (typeVariable.UniqueType.IsSameAs(term.LHSType.UniqueType) && term.RHSType.Category == TypeCategory.ExplicitType)
                {
                    if (pairList == null)
                        pairList = new List<TermPair>();
                    pairList.Add(term);
                }
            }

            if (pairList != null && pairList.Count > 1)
            {
                MathInfo newType = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(
                    new MathInfo(NamesCore.TypeIntersection, pairList.Select(p => p.RHSType.UniqueType), null,
                    Predefined.TypeType, typeComparer), typeComparer);

                if (newType != null && !newType.IsSameAs(Predefined.TypeNull))
                {
                    for (var i = 0; i < pairList.Count; i++)
                    {
                        TermPair pair = pairList[i];
                        if (i == 0)
                        {
                            DefinedType newDefined = new DefinedType(newType, typeComparer);
                            newDefined.InitializeUniqueTypes();

                            pair.ReplaceRHSParameter(newDefined);
                        }
                        else
                            pairsList.RemovePair(pair);
                    }
                }
                return true;
            }

            return false;
        }

        private void EvaluateUnionAndIntersectionInSettings()
        {
            MathInfo unionExpr = settings.Values.Select(s => GetUnionAndIntersection (s)).Where
                (union => union != null).FirstOrDefault();

            while (unionExpr != null)
            {
                MathInfo newExpr = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(unionExpr, typeComparer) ??
                    SelectTypeFromUnionIntersection(unionExpr);

                MakeSettingSubstitutions(unionExpr, newExpr);

                unionExpr = settings.Values.Select(s => GetUnionAndIntersection(s)).Where
                    (union => union != null).FirstOrDefault();
            }
        }

        private MathInfo SelectTypeFromUnionIntersection(MathInfo expr)
        {
            foreach (MathInfo param in expr)
            {
                if (TypeFunctions.IsExplicitType(param))
                    return param;
            }

            return Predefined.TypeObject;
        }

        private MathInfo GetUnionAndIntersection (MathInfo typeExpr)
        {

            if (typeExpr.NameID == NamesCore.TypeUnion || typeExpr.NameID == NamesCore.TypeIntersection)
                return typeExpr;

            foreach (MathInfo nxtExpr in typeExpr.Parameters)
            {
                MathInfo unionExpr = GetUnionAndIntersection(nxtExpr);
                if (unionExpr != null)
                    return unionExpr;
            }

            return null;
        }

        private bool RefineObjectOrder()
        {
            bool change = false;

            TypeObjectOrder orderInfo = new TypeObjectOrder(pairsList.Pairs, typeComparer);

            foreach (MathInfo nxtVariable in orderInfo.ObjectOrderVariables)
            {
                pairsList.SubstituteIntoPairs(nxtVariable, Predefined.TypeObject, typeComparer);

                settings.Add(nxtVariable, Predefined.TypeObject);
                change = true;
            }

#if DEBUG
            Logger.AddStatusFile("Remove Invaid Pairs");
            Logger.Show(orderInfo.InvalidTermPairs, "orderInfo.InvalidTermPairs", typeComparer);
#endif
            foreach (TermPair pair in orderInfo.InvalidTermPairs)
            {
                change = true;
                pairsList.RemovePair(pair);
            }

            if (change)
            {
                pairsList.RemoveUnneededTermPairs();
                Config.Step();
            }


            return change;
        }

        private bool BuildBothSideEqualities()
        {
            bool changed = false;
            bool newPairs;

            do
            {
                Queue<MathInfo> valueQueue = new Queue<MathInfo>(GetTypeVariableList());

                while (valueQueue.Count > 0)
                {
                    MathInfo typeVariable = valueQueue.Dequeue();

                    TypePairs termPairs = new TypePairs(typeVariable, pairsList);
                    MathInfo rightSetting = termPairs.BuildRightSetting(typeComparer);
                    if (rightSetting != null)
                    {
                        MathInfo leftSetting = termPairs.BuildLeftSetting(typeComparer);
                        if (leftSetting != null && termPairs.ParameterPairs.Count == 0)
                        {
                            foreach (TermPair nxtPair in termPairs.LeftPairs)
                            {
                                pairsList.RemovePair(nxtPair);
                            }

                            foreach (TermPair nxtPair in termPairs.RightPairs)
                            {
                                TermPairs.UpdatePairRHS(nxtPair, leftSetting, typeComparer);
                            }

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
                                MakeSetting(typeVariable, rightSetting);

                            changed = true;
#if DEBUG
                            Logger.AddStatusFile("Both Side Equalities Found");
                            Logger.Show(typeVariable, typeComparer, "typeVariable");
#endif
                            Config.Step();
                            if (Config.Done())
                                return changed;

                        }

                    }
                }

                if (changed)
                    newPairs = RefineIntersectionAndUnionInTermPairs();
                else
                    newPairs = false;

            } while (newPairs);

            return changed;
        }


        private bool BuildLeftOnlyEqualities()
        {
            bool changed = false;

            Queue<MathInfo> valueQueue = new Queue<MathInfo>(GetTypeVariableList());

            while (valueQueue.Count > 0)
            {
                MathInfo typeVariable = valueQueue.Dequeue();

                TypePairs termPairs = new TypePairs(typeVariable, pairsList);
                if (termPairs.RightPairs.Count == 0 && termPairs.MapPairs.Count == 0)
                {
                    MathInfo leftSetting = termPairs.BuildLeftSetting(typeComparer);
                    if (leftSetting != null)
                    {
                        MakeSetting(typeVariable, leftSetting);

                        changed = true;
#if DEBUG
                        Logger.AddStatusFile("Left Side Only Found");
                        Logger.Show(typeVariable, typeComparer, "typeVariable");
#endif
                        Config.Step();
                        if (Config.Done())
                            return changed;
                    }
                }
            }

            return changed;
        }

        private bool BuildRightEqualities()
        {
            bool changed = false;

            Queue<MathInfo> valueQueue = new Queue<MathInfo>(GetTypeVariableList());

            while (valueQueue.Count > 0)
            {
                MathInfo typeVariable = valueQueue.Dequeue();

                TypePairs termPairs = new TypePairs(typeVariable, pairsList);
                MathInfo rightSetting = termPairs.BuildRightSetting(typeComparer);
                if (rightSetting != null && termPairs.ParameterPairs.Count > 0)
                {
                    MakeSetting(typeVariable, rightSetting);

                    changed = true;
#if DEBUG
                    Logger.AddStatusFile("Right Equalities Found");
                    Logger.Show(typeVariable, typeComparer, "typeVariable");
#endif
                    Config.Step();
                    if (Config.Done())
                        return changed;
                }
            }

            return changed;
        }

        private bool BuildTypeVariableEqualities()
        {
            bool changed = false;

            Queue<MathInfo> valueQueue = new Queue<MathInfo>(GetTypeVariableList());

            while (valueQueue.Count > 0)
            {
                MathInfo typeVariable = valueQueue.Dequeue();

                TypePairs termPairs = new TypePairs(typeVariable, pairsList);
                if (termPairs.ParameterPairs.Count == 0)
                {
                    MathInfo refinedExpr = termPairs.BuildSetting(typeComparer);
                    if (refinedExpr != null)
                    {
                        MakeSetting(typeVariable, refinedExpr);

                        changed = true;
#if DEBUG
                        Logger.AddStatusFile("Type Variable Equalities Found");
                        Logger.Show(refinedExpr, typeComparer, "refinedExpr");
                        Logger.Show(typeVariable, typeComparer, "typeVariable");
#endif
                        Config.Step();
                        if (Config.Done())
                            return changed;
                    }
                }
            }

            return changed;
        }

        private IEnumerable<MathInfo> GetTypeVariableList()
        {
            foreach (GenericType nxtGenerics in genericTypes.Values)
            {
                if (ShouldIncludeTypeVariable (nxtGenerics))
                    yield return nxtGenerics.UniqueType;
            }
        }

        private bool ShouldIncludeTypeVariable (GenericType generic)
        {
            if (settings.ContainsKey(generic.UniqueType))
                return false;

            if (generic.Category != TypeCategory.TypeVariable &&
                generic.Category != TypeCategory.UndefinedVariable &&
                generic.Category != TypeCategory.ResultType)
            {
                return false;
            }

            if (InDotRPair(generic.UniqueType))
                return false;

            if (generic.Category == TypeCategory.ResultType && IsInResultType(generic.UniqueType))
                return false;

            return true;
        }

        private bool InDotRPair(MathInfo uniqueType)
        {
            foreach (var pair in pairsList.Pairs)
            {
                MathInfo lhs = pair.LHSType.UniqueType;
                MathInfo rhs = pair.RHSType.UniqueType;

                if (TypeVariableProvider.IsDotRVariable(lhs) && rhs.Contains(uniqueType) && rhs.ParameterCount > 0)
                    return true;
            }

            return false;
        }

        private bool IsInResultType(MathInfo uniqueType)
        {
            foreach (TermPair pair in pairsList.Pairs)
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
            return pair.LHSType.UniqueType.Contains(NamesCore.ResultType) &&
                pair.LHSType.UniqueType.Contains(uniqueType);
        }

        private bool RefineResultTypePairs()
        {
            bool change = false;

            Queue<TermPair> pairQueue = new Queue<TermPair>
            (
                pairsList.Pairs.Where(pair => pair.LHSType.UniqueType.NameID == NamesCore.ResultType)
            );

            while (pairQueue.Count > 0)
            {
                TermPair nxtPair = pairQueue.Dequeue();
                if (nxtPair.LHSType.UniqueType.ParameterCount == 1)
                {
                    MathInfo uniqueParam = nxtPair.LHSType.UniqueType.Parameter(1);
                    if (uniqueParam.IsTypeVariable)
                    {
#if DEBUG
                        Logger.AddStatusFile("Found Result Type");
                        Logger.Show(uniqueParam, typeComparer, "uniqueParam");
#endif
                        int maxOrder = GetMaxOrderInTermPairs(uniqueParam);
                        if (maxOrder > 0)
                        {
#if DEBUG
                            Logger.AddStatusFile("Build higher order");
#endif
                            MathInfo higherOrderExpression = BuildHigherOrderExpression(maxOrder);
                            MakeSetting(uniqueParam, higherOrderExpression);

#if DEBUG
                            Logger.AddStatusFile("Make Setting at Result Type");
                            Logger.AddStatusFile(uniqueParam);
                            Logger.AddStatusFile(higherOrderExpression);

                            Logger.AddStatusFile("Term Pairs Before");
                            Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
#endif
                            MakeSubstitutionInPairs(uniqueParam, higherOrderExpression);
#if DEBUG
                            Logger.AddStatusFile("Term Pairs After");
                            Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
#endif

                            change = true;
                            Config.Step();
                            if (Config.Done())
                                return true;

                        }
                    }
                }
            }

            if (change)
            {
#if DEBUG
                Logger.AddStatusFile("Refine Compound Term Pairs Result Type");
#endif
                pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer);
            }

            return change;
        }

        private MathInfo BuildHigherOrderExpression(int order)
        {
            MathInfo result = variableProvider.NextResultTypeVariable();
            GenericType generic = new GenericType(TypeCategory.ResultType, result, result, typeComparer);
            genericTypes.Add(generic.UniqueType, generic);

            for (int i = 0; i < order; i++)
            {
                MathInfo nxtTypeVar = variableProvider.NextTypeVariable();
                Config.Limits.OrderSubstitutionCount++;
                GenericType genType = new GenericType(TypeCategory.TypeVariable, nxtTypeVar, nxtTypeVar, typeComparer);
                genericTypes.Add(genType.UniqueType, genType);

                result = new MathInfo(NamesTypes.To, MathCommon.GetParameters(nxtTypeVar, result, null, null, null), null,
                    Predefined.TypeType, typeComparer);
            }

            return result;
        }

        private int GetMaxOrderInTermPairs(MathInfo dotRVariable)
        {
            int result = 0;

            foreach (TermPair pair in pairsList.Pairs)
            {
                MathInfo lhsUnique = pair.LHSType.UniqueType;
                MathInfo rhsUnique = pair.RHSType.UniqueType;

                if (dotRVariable.IsSameAs(lhsUnique))
                {
                    int order = TypeFunctions.CalculateMapOrder(rhsUnique);
                    if (order > result)
                        result = order;
                }
                else if (dotRVariable.IsSameAs(rhsUnique))
                {
                    int order = TypeFunctions.CalculateMapOrder(lhsUnique);
                    if (order > result)
                        result = order;
                }
            }

            return result;
        }

        private int CalculateMapOrder(MathInfo typeExpr, Dictionary<MathInfo, int> typeVariableOrder)
        {
            if (typeVariableOrder.ContainsKey(typeExpr))
                return typeVariableOrder[typeExpr];

            if (typeExpr.ParameterCount > 0)
            {
                return typeExpr.Parameters.Sum(p => CalculateMapOrder(p, typeVariableOrder)) + 1;
            }
            else
            {
                return 0;
            }
        }


        private void BuildPairs(IEnumerable<TermTypeInfo> definedTerms, DefinedType requiredDefinedType,
            ITypeComparer typeComparer)
        {
            pairsList = new TermPairs(definedTerms, requiredDefinedType, typeComparer);

            BuildResultTypePairs(typeComparer);

            this.OriginalPairsList = new TermPairs(pairsList.Pairs);

            foreach (TermTypeInfo nxtTerm in definedTerms)
            {
                if (nxtTerm.Equalities != null)
                {
                    foreach (MathInfo key in nxtTerm.Equalities.Keys)
                    {
                        MathInfo setEpr = nxtTerm.Equalities[key];
                        settings.Add(key, setEpr);

                        if (!ContainsFunction(setEpr))
                            pairsList.SubstituteIntoPairs(key, setEpr, typeComparer);
                    }
                }

                if (nxtTerm.TermPairs != null)
                {
                    foreach (MathInfo pair in nxtTerm.TermPairs)
                    {
                        pairsList.BuildPair(pair, typeComparer);
                    }
                }
            }
        }

        private void BuildResultTypePairs(ITypeComparer typeComparer)
        {
            // In the case where we have a condition of the form r(a) = n1 or n2,
            // Build the new pairs here and remove the conditions

            foreach (TypeCondition cond in new List<TypeCondition>(conditionList.Items))
            {
                MathInfo lhs = cond.LhsExpr;
                if (lhs.NameID == NamesCore.ResultType && lhs.ParameterCount == 1)
                {
                    conditionList.Remove(cond.Key);

                    if (cond.TypeInstanceList.Count() == 1)
                    {
                        MathInfo instance = cond.TypeInstanceList.First();
                        lhs = new MathInfo(NamesCore.ResultType, MathCommon.GetParameters(lhs.Parameter(1),
                            null, null, null, null), null, Predefined.TypeType, typeComparer);

                        TermPair pair = new TermPair(lhs, instance, true, typeComparer);
                        this.pairsList.AddPair(pair);
                    }
                    else
                    {
                        GenericType uGeneric = new GenericType(new MathInfo(MathCommon.NameList.RegisterName("U", "Variables"),
                            Predefined.TypeType.NameID), TypeCategory.GenericType, variableProvider.NextGenericTypeVariable(), typeComparer);
                        this.genericTypes.Add(uGeneric.UniqueType, uGeneric);

                        TypeCondition newCond = new TypeCondition(uGeneric.UniqueType, cond.TypeInstanceList);
                        conditionList.Add(newCond);

                        lhs = new MathInfo(NamesCore.ResultType, MathCommon.GetParameters(lhs.Parameter(1),
                            null, null, null, null), null, Predefined.TypeType, typeComparer);

                        TermPair pair = new TermPair(lhs, uGeneric.UniqueType, true, typeComparer);
                        this.pairsList.AddPair(pair);
                    }
                }
            }

        }

        private void BuildVariableList(IEnumerable<TermTypeInfo> definedTerms)
        {
            foreach (TermTypeInfo nxtInfo in definedTerms)
            {
                foreach (DefinedType definedType in nxtInfo.DefinedTypes.Types)
                {
                    MathInfo typeExpr = definedType.UniqueType;
                    AddDefinedType(typeExpr);
                }

            }

            foreach (TypeCondition cond in conditionList.Items)
            {
                if (TypeVariableProvider.IsDotGVariable(cond.Key))
                    variableList.Add(cond.Key);
            }

        }

        private void AddDefinedType(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesTypes.To)
            {
                foreach (MathInfo nxtParam in typeExpr.Parameters)
                {
                    AddDefinedType(nxtParam);
                }
            }
            else if (typeExpr.IsTypeVariable || typeExpr.NameID == NamesCore.TypeLocation)
            {
                variableList.Add(typeExpr);
            }
        }

        internal void RefineCompoundPairs()
        {
            Queue<TermPair> pairQueue = new Queue<TermPair>(pairsList.Pairs);

            while (pairQueue.Count > 0)
            {
                TermPair nxtPair = pairQueue.Dequeue();

                bool refine = (nxtPair.RHSType.Category == TypeCategory.ExplicitType && (nxtPair.LHSType.Category == TypeCategory.MapType))
                    || (nxtPair.RHSType.Category == TypeCategory.MapType && (nxtPair.LHSType.Category == TypeCategory.ExplicitType))
                    || ((nxtPair.RHSType.Category == TypeCategory.MapType) && (nxtPair.LHSType.Category == TypeCategory.MapType));

                bool refine2 = (nxtPair.RHSType.Category == TypeCategory.ExplicitType && (nxtPair.LHSType.Category == TypeCategory.TypeFunction))
                    || (nxtPair.RHSType.Category == TypeCategory.TypeFunction && (nxtPair.LHSType.Category == TypeCategory.ExplicitType))
                    || ((nxtPair.RHSType.Category == TypeCategory.TypeFunction) && (nxtPair.LHSType.Category == TypeCategory.TypeFunction));

                if (refine || refine2)
                {
                    BuildCompoundPairs(nxtPair, typeComparer);
                    pairsList.RemovePair(nxtPair);
                    Config.Step();
                }

                if (Config.Done())
                    break;

            }
        }

        private void BuildCompoundPairs(TermPair pair, ITypeComparer typeComparer)
        {
            foreach (MathInfo subCond in typeComparer.GetSubtypeConditions(pair.LHSType.UniqueType, pair.RHSType.UniqueType))
            {
                if (subCond.NameID == NamesCore.Subtype && subCond.ParameterCount == 2)
                {
                    MathInfo parent = subCond.Parameter(1);
                    MathInfo child = subCond.Parameter(2);

                    DefinedType lhsType = (genericTypes.ContainsKey(parent)) ? genericTypes[parent].Defined :
                            new DefinedType(parent);

                    DefinedType rhsType;
                    if (genericTypes.ContainsKey(child))
                        rhsType = genericTypes[child].Defined;
                    else
                    {
                        rhsType = new DefinedType(child, typeComparer);
                        if (rhsType.UniqueType == null)
                            rhsType.UniqueType = rhsType.OriginalType;
                    }

                    TermPair newPair = new TermPair(lhsType, rhsType, false);
                    pairsList.AddPair(newPair);

#if DEBUG
                    Logger.AddStatusFile("Build Compound Pairs");
                    Logger.Show(pair.LHSType.UniqueType, this.typeComparer, "pair.LHSType.UniqueType");
                    Logger.Show(pair.RHSType.UniqueType, this.typeComparer, "pair.RHSType.UniqueType");
                    Logger.AddStatusFile("New Term Pair");
                    Logger.Show(lhsType.UniqueType, this.typeComparer, "lhsType.UniqueType");
                    Logger.Show(rhsType.UniqueType, this.typeComparer, "rhsType.UniqueType");
#endif
                }
            }
        }

        protected bool RefineSingleInstanceGenericTypes()
        {
            bool change = false;

            foreach (TypeCondition nxtCondition in conditionList.Items.ToList())
            {
                if (nxtCondition.TypeInstanceList.Count() == 1 && 
                    nxtCondition.LhsExpr.NameID != NamesCore.ResultType)
                {
                    MathInfo singleInstance = nxtCondition.TypeInstanceList.Single();
                    conditionList.Remove(nxtCondition.Key);

                    MakeSetting(nxtCondition.Key, singleInstance);

                    foreach (TermPair pair in pairsList.Pairs.Where(nxtPair => nxtPair.Contains (nxtCondition.Key)).ToList ())
                    {
                        this.MakeSubstitutionsInTermPair(pair);
                    }
                    change = true;
                }
            }

            if (change)
                Config.Step();

            return change;
        }

        private bool RefineIntersectionAndUnionInTermPairs()
        {
            bool change = false;

            Queue<TermPair> pairQueue = new Queue<TermPair>(pairsList.Pairs);

            while (pairQueue.Count > 0)
            {
                TermPair nxtPair = pairQueue.Dequeue();

                MathInfo lhs = nxtPair.LHSType.UniqueType;
                MathInfo rhs = nxtPair.RHSType.UniqueType;

                if (rhs.NameID == NamesCore.TypeIntersection && rhs.ParameterCount > 1)
                {
                    pairsList.RemovePair(nxtPair);
                    foreach (MathInfo typeExpr in rhs.Parameters)
                    {
                        DefinedType type = new DefinedType(typeExpr, typeComparer);
                        type.InitializeUniqueTypes();

                        TermPair pair = new TermPair(nxtPair.LHSType, type, false);
                        pairsList.AddPair(pair);
                    }

                    change = true;
                }
                else if (lhs.NameID == NamesCore.TypeUnion && lhs.ParameterCount > 1)
                {
                    pairsList.RemovePair(nxtPair);
                    foreach (MathInfo typeExpr in lhs.Parameters)
                    {
                        DefinedType type = new DefinedType(typeExpr, typeComparer);
                        type.InitializeUniqueTypes();

                        TermPair pair = new TermPair(type, nxtPair.RHSType, false);
                        pairsList.AddPair(pair);
                    }

                    change = true;
                }
            }

            return change;
        }

        private bool MakeSubstitutions()
        {
            if (FlipDotUSettings())
            {
                if (Config.Done())
                    return true;
            }

            Dictionary<MathInfo, HashSet<MathInfo>> settingsContaining = BuildKeysForSettingsContaining();
            Dictionary<MathInfo, MathInfo> nodeSettings = new Dictionary<MathInfo, MathInfo>();
            int duplicateNodeSettings = 0;
            bool change = false;

            Queue<MathInfo> keyQueue = new Queue<MathInfo>
                (
                    settings.Keys.OrderBy(key => DotVThenDotU(key)).ThenBy(key => NumberOfSettingKeys(key))
                );

            while (keyQueue.Count > 0)
            {
                MathInfo key = keyQueue.Dequeue();

                if (settings.ContainsKey(key) && settingsContaining.ContainsKey(key))
                {
                    MathInfo mainValue = settings[key];
                    if (!ContainsFunction(mainValue))
                    {
                        foreach (MathInfo affectedKey in settingsContaining[key])
                        {
                            if (settings.ContainsKey(affectedKey))
                            {
                                MathInfo newValue = settings[affectedKey].ReplaceMatching(key, mainValue).Flatten();
#if DEBUG
                                Logger.AddStatusFile("Make Substitution");
                                Logger.Show(key, typeComparer, "key");
                                Logger.Show(affectedKey, typeComparer, "affectedKey");
                                Logger.Show(mainValue, typeComparer, "mainValue");
                                Logger.Show(settings[affectedKey], typeComparer, "settings[affectedKey]");
                                Logger.Show(newValue, typeComparer, "newValue");
#endif
                                if (newValue.Contains(NamesCore.TypeLocation))
                                {
                                    newValue = SimplifyLocations(newValue);
#if DEBUG
                                    Logger.AddStatusFile("Simplify Locations");
                                    Logger.Show(newValue, typeComparer, "newValue");
#endif
                                }

                                newValue = RemoveKeyFromSetting(affectedKey, newValue);

                                if (newValue == null)
                                    settings.Remove(affectedKey);
                                else
                                {
                                    MathInfo finalValue;

#if DEBUG
                                    Logger.AddStatusFile("Check for duplicate substitution");
#endif

                                    if (nodeSettings.ContainsKey(newValue))
                                    {
#if DEBUG
                                        Logger.AddStatusFile("Found Duplicate");
                                        Logger.Show(nodeSettings[newValue], "nodeSettings[newValue]", typeComparer);
#endif


                                        finalValue = nodeSettings[newValue];
                                        duplicateNodeSettings++;
                                    }
                                    else
                                    {
                                        newValue = RemoveDuplicateParameters(newValue);

#if DEBUG
                                        Logger.AddStatusFile("New Value: Before Evaluating Type Setting");
                                        Logger.Show(newValue, this.typeComparer, "newValue");
#endif
                                        if (this.NeedsEvaluateTypeSetting(newValue))
                                        {
                                            finalValue = EvaluateTypeSetting(newValue);

#if DEBUG
                                            Logger.AddStatusFile("New Value: finalValue type function");
                                            Logger.Show(finalValue, this.typeComparer, "finalValue");
#endif

                                            if (finalValue == null)
                                                finalValue = newValue;

                                            if (!nodeSettings.ContainsKey(newValue))
                                                nodeSettings.Add(newValue, finalValue);
                                        }
                                        else
                                        {
                                            finalValue = newValue;
#if DEBUG
                                            Logger.AddStatusFile("New Value: finalValue not type function");
                                            Logger.Show(finalValue, this.typeComparer, "finalValue");
#endif
                                            if (!nodeSettings.ContainsKey(newValue))
                                                nodeSettings.Add(newValue, finalValue);
                                        }
                                    }

#if DEBUG
                                    Logger.AddStatusFile("New Value: Update Setting");
                                    Logger.Show(finalValue, this.typeComparer, "finalValue");
#endif

                                    UpdateSetting(affectedKey, finalValue);
                                }

                                change = true;
                            }
                        }
                    }
                }
            }

            if (change)
                Config.Step();

#if DEBUG
            Logger.AddStatusFile("Make Substitutions");
            Logger.Show(settings, "settings", typeComparer);
            Logger.Show(pairsList.Pairs, "pairsList.Pairs", typeComparer);
            Logger.AddStatusFile("Node Settings");
            foreach (KeyValuePair<MathInfo, MathInfo> pair in nodeSettings)
            {
                Logger.Show(pair.Key, this.typeComparer, "Key");
                Logger.Show(pair.Value, this.typeComparer, "Value");
            }
#endif

            return change;
        }

        private bool FlipDotUSettings()
        {
            bool result = false;
            Queue<MathInfo> keyQueue = new Queue<MathInfo>(settings.Keys);

            while (keyQueue.Count > 0)
            {
                MathInfo key = keyQueue.Dequeue();

                if (TypeVariableProvider.IsDotUVariable(key))
                {
                    MathInfo value = settings[key];
                    if (TypeVariableProvider.IsDotVVariable(value))
                    {
                        if (!settings.ContainsKey(value))
                        {
                            settings.Remove(key);
                            settings.Add(value, key);

                            MakeSubstitutionInPairs(value, key);

#if DEBUG
                            Logger.AddStatusFile("Found Dot U to Dot V with no conflict");
                            Logger.Show(key, typeComparer, "key");
                            Logger.Show(value, typeComparer, "value");
#endif
                            result = true;

                            Config.Step();
                            if (Config.Done())
                                return result;
                        }
                    }
                }
            }

            return result;
        }

        private Dictionary<MathInfo, HashSet<MathInfo>> BuildKeysForSettingsContaining()
        {
            Dictionary<MathInfo, HashSet<MathInfo>> result = new Dictionary<MathInfo, HashSet<MathInfo>>();

            foreach (MathInfo key in settings.Keys)
            {
                foreach (MathInfo variable in TypeFunctions.GetTypeVariables(settings[key]))
                {
                    HashSet<MathInfo> keySet;
                    if (!result.ContainsKey(variable))
                    {
                        keySet = new HashSet<MathInfo>();
                        result.Add(variable, keySet);
                    }
                    else
                        keySet = result[variable];

                    keySet.Add(key);
                }
            }

            return result;
        }

        private MathInfo RemoveDuplicateParameters(MathInfo setting)
        {
            if (setting.ParameterCount == 0)
                return setting;

            if (setting.NameID != NamesCore.TypeIntersection && setting.NameID != NamesCore.TypeUnion)
                return setting;

            HashSet<MathInfo> paramList = new HashSet<MathInfo>(RemoveDuplicates(setting.Parameters));

            foreach (MathInfo setEntry in paramList)
            {
                if (setEntry.NameID == NamesCode.List)
                    return setting;
            }

            if (paramList.Count == 1)
                return paramList.First();

            if (HasChanged(setting, paramList))
                return setting.ReplaceParameterAndType(paramList, setting.ExpressionType, null);
            else
                return setting;
        }

        private static bool HasChanged(MathInfo setting, HashSet<MathInfo> parameters)
        {
            if (parameters.Count < setting.ParameterCount)
                return true;

            int index = 1;
            foreach (MathInfo par in parameters)
            {
                MathInfo setPar = setting.Parameter(index);
                if (!par.IsSameAs(setPar))
                    return true;

                index++;
            }

            return false;
        }

        private IEnumerable<MathInfo> RemoveDuplicates(IEnumerable<MathInfo> parameters)
        {
            foreach (MathInfo par in parameters)
                yield return RemoveDuplicateParameters(par);
        }

        private bool NeedsEvaluateTypeSetting(MathInfo setting)
        {
            if (ContainsFunction(setting))
                return false;

            if (setting.NameID != NamesCore.TypeIntersection && setting.NameID != NamesCore.TypeUnion)
                return true;

            int variableTypes = 0;

            foreach (MathInfo par in setting)
            {
                if (par.NameID == NamesCore.TypeIntersection || par.NameID == NamesCore.TypeUnion)
                    return true;

                if (!par.IsTypeVariable)
                    variableTypes++;
            }

            return variableTypes > 1;
        }

        private int DotVThenDotU(MathInfo key)
        {
            return TypeVariableProvider.IsDotVVariable(key) ? 0 : 1;
        }

        private int NumberOfSettingKeys(MathInfo key)
        {
            int result = 0;

            IEnumerable<MathInfo> variables = TypeFunctions.GetTypeVariables(settings[key]);

            foreach (MathInfo variable in variables)
            {
                if (settings.ContainsKey(variable))
                    result++;
            }

            return result;
        }

        private void MakeSubstitutionInPairs(MathInfo currentExpr, MathInfo newExpr)
        {
            Queue<TermPair> pairQueue = new Queue<TermPair>(pairsList.Pairs);

            while (pairQueue.Count > 0)
            {
                TermPair nxtPair = pairQueue.Dequeue();

                MathInfo newLhs = nxtPair.LHSType.UniqueType.ReplaceMatching(currentExpr, newExpr);
                MathInfo newRhs = nxtPair.RHSType.UniqueType.ReplaceMatching(currentExpr, newExpr);
                if (newLhs != nxtPair.LHSType.UniqueType || newRhs != nxtPair.RHSType.UniqueType)
                {
                    pairsList.RemovePair(nxtPair);

                    if (newLhs != nxtPair.LHSType.UniqueType)
                        TermPairs.UpdatePairLHS(nxtPair, newLhs, typeComparer);
                    if (newRhs != nxtPair.RHSType.UniqueType)
                        TermPairs.UpdatePairRHS(nxtPair, newRhs, typeComparer);

                    pairsList.AddPair(nxtPair);
                }
            }
        }

        private void MakeSubstitutionsInTermPair(TermPair pair)
        {
            MathInfo uniqueLHS = MakeTypeSubstitutions(pair.LHSType.UniqueType, new HashSet<MathInfo>());
            MathInfo uniqueRHS = MakeTypeSubstitutions(pair.RHSType.UniqueType, new HashSet<MathInfo>());

            if (uniqueLHS != pair.LHSType.UniqueType || uniqueRHS != pair.RHSType.UniqueType)
            {
                if (!ContainsFunction(uniqueLHS) && !ContainsFunction(uniqueRHS))
                {
                    pairsList.RemovePair(pair);

                    if (uniqueLHS != pair.LHSType.UniqueType)
                        TermPairs.UpdatePairLHS(pair, uniqueLHS, typeComparer);
                    if (uniqueRHS != pair.RHSType.UniqueType)
                        TermPairs.UpdatePairRHS(pair, uniqueRHS, typeComparer);

                    pairsList.AddPair(pair);
                }
            }
        }

        private MathInfo MakeTypeSubstitutions(MathInfo typeExpr, HashSet<MathInfo> parents)
        {
            if (settings.ContainsKey(typeExpr) && !parents.Contains(typeExpr))
            {
                parents.Add(typeExpr);
                return MakeTypeSubstitutions(settings[typeExpr], parents);
            }

            if (typeExpr.ParameterCount > 0)
            {
                bool change = false;

                List<MathInfo> newParameters = new List<MathInfo>();

                foreach (MathInfo nxtParam in typeExpr)
                {
                    MathInfo newParam = MakeTypeSubstitutions(nxtParam, new HashSet<MathInfo>());

                    if (newParam != nxtParam)
                        change = true;

                    newParameters.Add(newParam);
                }

                if (change)
                    return typeExpr.ReplaceParameterAndType(newParameters, typeExpr.ExpressionType, null).Flatten();
            }

            return typeExpr;

        }

        private bool SimplifySettings()
        {
            bool change = false;

            foreach (MathInfo key in settings.Keys.ToList ())
            {
                MathInfo setting = settings[key];
                if (setting.ParameterCount > 0 && !ContainsFunction(setting))
                {
                    MathInfo simplified = EvaluateTypeSetting(setting);
                    if (simplified != null)
                    {
                        UpdateSetting(key, simplified);
                        change = true;
                    }
                }
            }

            if (change)
                Config.Step();

            return change;
        }

        private MathInfo EvaluateTypeSetting(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeIntersection || typeExpr.NameID == NamesCore.TypeUnion)
                typeExpr = TypeFunctions.ConvertIntersectionOfUnion(typeExpr, typeComparer);
            bool isIntersection = typeExpr.NameID == NamesCore.TypeIntersection;
            MathInfo eval = EvaluateUnionIntersection.Evaluate(typeExpr, typeComparer, null);
            if (isIntersection && Predefined.TypeNull.IsSameAs (eval))
            {
                // If it is an intersection and is evaluated to null - only assign to null if there 
                // there is a null type in the intersection

                bool foundNull = false;

                foreach (MathInfo par in typeExpr.Parameters)
                {
                    if (par.IsSameAs (Predefined.TypeNull))
                    {
                        foundNull = true;
                    }
                }

                if (!foundNull)
                    return null;
            }

            return eval;
        }

        private void MakeSetting(MathInfo variable, MathInfo settingExpr)
        {
            settings.Add(variable, settingExpr);
#if DEBUG
            Logger.AddStatusFile("Make Setting");
            Logger.Show(variable, this.typeComparer, "variable");
            Logger.Show(settingExpr, this.typeComparer, "settingExpr");
#endif
        }

        private MathInfo GetTypeIntersectionUnionExpression(MathInfo expr)
        {
            foreach (MathInfo p in expr)
            {
                MathInfo result = GetTypeIntersectionUnionExpression(p);
                if (result != null)
                    return result;
            }

            if (expr.NameID != NamesCore.TypeIntersection && expr.NameID != NamesCore.TypeUnion)
                return null;

            return expr;
        }

        private void MakeSettingSubstitutions(MathInfo key, MathInfo setting)
        {
            foreach (MathInfo nxtKey in settings.Keys.ToList ())
            {
                MathInfo value = settings[nxtKey];
                if (value.Contains(key))
                {
                    MathInfo newValue = value.ReplaceMatching(key, setting).Flatten();
                    if (newValue.Contains(NamesCore.TypeLocation))
                    {
                        newValue = SimplifyLocations(newValue);
                    }

                    newValue = RemoveKeyFromSetting(nxtKey, newValue);
                    if (newValue == null)
                        settings.Remove(nxtKey);
                    else
                        settings[nxtKey] = newValue;
                }
            }
        }

        private MathInfo RemoveKeyFromSetting(MathInfo key, MathInfo newSetting)
        {
#if DEBUG
            Logger.AddStatusFile("Remove Key from Setting"); 
            Logger.Show(key, this.typeComparer, "key");
            Logger.Show(newSetting, this.typeComparer, "newSetting");
#endif
            if (newSetting.Contains(key))
            {
                if (key.IsSameAs(newSetting))
                    newSetting = null;
                else if (newSetting.NameID == NamesCore.TypeUnion && TypeVariableProvider.IsDotUVariable(key) &&
                    newSetting.Parameters.Where(p => p.IsSameAs(key)).Count () > 0)
                {
                    newSetting = null;
                }
                else if (newSetting.NameID == NamesCore.TypeIntersection || newSetting.NameID == NamesCore.TypeUnion)
                {
                    MathInfo converted = TypeFunctions.ConvertIntersectionOfUnion(newSetting, typeComparer);
                    if (converted != null)
                        newSetting = converted;

                    List<MathInfo> paramList = new List<MathInfo>();
                    foreach (MathInfo param in newSetting)
                    {
                        if (!param.IsSameAs(key))
                        {
                            if (param.Contains(key))
                            {
                                MathInfo newParam = RemoveKeyFromSetting(key, param);
                                if (newParam != null)
                                    paramList.Add(newParam);
                            }
                            else
                                paramList.Add(param);
                        }

                    }

                    if (paramList.Count == 1)
                        newSetting = paramList[0];
                    else
                        newSetting = newSetting.ReplaceParameterAndType(paramList, newSetting.ExpressionType, null);
                }
            }

            return newSetting;
        }

        private MathInfo SimplifyLocations(MathInfo typeExpr)
        {
#if DEBUG
            Logger.AddStatusFile("In Simplify Locations");
            Logger.Show(typeExpr, this.typeComparer, "typeExpr");
#endif
            if (typeExpr.NameID == NamesCore.TypeLocation && typeExpr.ParameterCount == 2)
            {
                MathLocation loc = MathLocation.CreateFromAtExpr(typeExpr.Parameter(2));
                MathInfo ruleExpr = typeExpr.Parameter(1);

                MathInfo newExpr;

                if (ruleExpr.NameID == NamesCode.List)
                {
                    List<MathInfo> paramList = new List<MathInfo>();
                    foreach (MathInfo p in ruleExpr)
                    {
                        paramList.Add(loc.Get(p));
                    }

                    newExpr = new MathInfo(NamesCode.List, paramList, null, Predefined.TypeType, typeComparer);
                }
                else
                {
                    newExpr = loc.Get(typeExpr.Parameter(1));
                }

#if DEBUG
                Logger.AddStatusFile("Convert complete");
                Logger.Show(typeExpr, this.typeComparer, "typeExpr");
                Logger.Show(newExpr, this.typeComparer, "newExpr");
#endif

                if (newExpr != null)
                    return newExpr;
            }
            else if (typeExpr.ParameterCount > 0)
            {
                bool change = false;

                List<MathInfo> paramList = new List<MathInfo>();
                foreach (MathInfo p in typeExpr)
                {
#if DEBUG
                    Logger.AddStatusFile("Convert param");
                    Logger.Show(p, this.typeComparer, "p");
#endif
                    MathInfo newParam = SimplifyLocations(p);

#if DEBUG
                    Logger.Show(newParam, this.typeComparer, "newParam");
#endif

                    if (newParam != p)
                        change = true;

                    paramList.Add(newParam);
                }

                if (change)
                {
                    return new MathInfo(typeExpr.NameID, paramList, null, typeExpr.ExpressionType, typeComparer);
                }
            }

            return typeExpr;
        }

        // The algorithm here detects whether a given DotR variable
        // can be eliminated from a Result type rule.  In general,
        // these are only those in which the settings follow the 
        // second order rules.  E.g.: 
        //  (\alpha -> \beta) -> \gamma -> \phi
        //  (\gamma -> \phi) -> \alpha -> \beta
        //  (\alpha -> \beta) -> \gamma

        private bool RemoveResultType()
        {
            bool change = false;
            Dictionary<MathInfo, int> typeOrders = GetTypeOrders();

            foreach (TermPair pair in pairsList.Pairs.Where(pair => HasDotRInResultType (pair)).ToList())
            {
                MathInfo dotRVariable = pair.LHSType.UniqueType.Parameter(1);
                if (!typeOrders.ContainsKey(dotRVariable))
                {
                    if (RemoveResultTypeFromPair(pair))
                        change = true;
                }
            }

            if (change)
                Config.Step();

            return change;
        }

        private Dictionary<MathInfo, int> GetTypeOrders()
        {
            Dictionary<MathInfo, int> variableTypeOrder = new Dictionary<MathInfo, int>();

            bool changed;

            foreach (MathInfo key in settings.Keys)
            {
                UpdateTypeOrder(variableTypeOrder, key, settings[key]);
            }

            do
            {
                changed = false;

                foreach (TermPair pair in pairsList.Pairs)
                {
                    MathInfo lhsUniqueType = pair.LHSType.UniqueType;
                    MathInfo rhsUniqueType = pair.RHSType.UniqueType;

                    if (lhsUniqueType.NameID == NamesCore.ResultType) // Ignore ResultType pairs
                        continue;

                    if (UpdateTypeOrder(variableTypeOrder, lhsUniqueType, rhsUniqueType))
                        changed = true;
                    if (UpdateTypeOrder(variableTypeOrder, rhsUniqueType, lhsUniqueType))
                        changed = true;
                }
            } while (changed);

            foreach (MathInfo key in variableTypeOrder.Keys.ToList ())
            {
                if (variableTypeOrder[key] == 0)
                    variableTypeOrder.Remove(key);
            }

            HashSet<MathInfo> processed = new HashSet<MathInfo>();

            foreach (MathInfo setting in settings.Values)
            {
                MathInfo expr = GetUnionIntersectionExpression(setting, processed);
                while (expr != null)
                {
                    processed.Add(expr);

                    int maxOrder = 0;
                    foreach (MathInfo variable in TypeFunctions.GetTypeVariables(expr))
                    {
                        if (variableTypeOrder.ContainsKey(variable))
                            maxOrder = variableTypeOrder[variable];
                    }

                    if (maxOrder > 0)
                    {
                        foreach (MathInfo variable in TypeFunctions.GetTypeVariables(expr))
                        {
                            if (!variableTypeOrder.ContainsKey(variable))
                                variableTypeOrder.Add(variable, maxOrder);
                            else
                                variableTypeOrder[variable] = maxOrder;
                        }
                    }

                    expr = GetUnionIntersectionExpression(setting, processed);
                }

            }

            return variableTypeOrder;
        }

        private static bool UpdateTypeOrder(Dictionary<MathInfo, int> variableTypeOrder, MathInfo expr1, MathInfo expr2)
        {
            bool changed = false;

            if (expr1.IsTypeVariable)
            {
                if (!variableTypeOrder.ContainsKey(expr1))
                    variableTypeOrder.Add(expr1, 0);

                int expr2Order = TypeFunctions.CalculateMapOrder(expr2);

                if (expr2.NameID == NamesCore.TypeIntersection || expr2.NameID == NamesCore.TypeUnion)
                {
                    foreach (MathInfo paramExpr in expr2)
                    {
                        int paramOrder = TypeFunctions.CalculateMapOrder(paramExpr);
                        if (paramOrder > expr2Order)
                            expr2Order = paramOrder;
                    }
                }
                else if (ContainsFunction(expr2))
                {
                    // When a function is encountered, there is the posiiblity that the
                    // function returns a function.   This needs to be checked further
                    // before determining the type order

                    expr2Order = 1;
                }

                if (expr2Order > variableTypeOrder[expr1])
                {
                    changed = true;
                    variableTypeOrder[expr1] = expr2Order;
                }
                else
                {
                    foreach (MathInfo nxtVariable in TypeFunctions.GetTypeVariables(expr2))
                    {
                        if (!variableTypeOrder.ContainsKey(nxtVariable))
                            variableTypeOrder.Add(nxtVariable, 0);

                        if (variableTypeOrder.ContainsKey(nxtVariable) &&
                            variableTypeOrder[nxtVariable] > variableTypeOrder[expr1])
                        {
                            changed = true;
                            variableTypeOrder[expr1] = variableTypeOrder[nxtVariable];
                        }
                    }
                }
            }


            return changed;
        }

        private static bool ContainsFunction(MathInfo expr)
        {
            if (expr.IsFunction)
                return true;

            foreach (MathInfo param in expr)
            {
                if (ContainsFunction(param))
                    return true;
            }

            return false;
        }


        private bool HasDotRInResultType(TermPair pair)
        {
            MathInfo lhs = pair.LHSType.UniqueType;

            return (lhs.NameID == NamesCore.ResultType && lhs.ParameterCount == 1);
        }

        private bool RemoveResultTypeFromPair(TermPair pair)
        {
            bool result = false;

            MathInfo lhs = pair.LHSType.UniqueType;
            if (lhs.NameID == NamesCore.ResultType && lhs.ParameterCount == 1)
            {
                MathInfo param = lhs.Parameter(1);
#if DEBUG
               Logger.AddStatusFile("ResultType");
               Logger.Show(param, typeComparer, "param");
#endif
                MathInfo newLhs = TypeFunctions.EvaluateResultType(param);
#if DEBUG
                Logger.AddStatusFile("NewResultType");
                Logger.Show(newLhs ?? param, typeComparer, "newLhs");
#endif
                if (newLhs != null)
                {
                    if (!settings.ContainsKey(newLhs) && newLhs.IsTypeVariable && !TypeVariableProvider.IsDotGVariable(newLhs))
                    {
                        MathInfo rhs = pair.RHSType.UniqueType;
                        pairsList.RemovePair(pair);
                        MakeSetting(newLhs, rhs);


                        foreach (TermPair nxtPair in pairsList.Pairs.Where (item => item.Contains (newLhs)).ToList ())
                        {
                            this.MakeSubstitutionsInTermPair(nxtPair);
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

        private bool AddGenericTypesToSettings()
        {
            bool change = false;

            foreach (TypeCondition nxtCond in conditionList.Items.ToList())
            {
                MathInfo key = nxtCond.Key;

                if (nxtCond.TypeInstanceList.Count() > 0 && settings.Keys.Count(settingKey => settingKey.Contains(key)) == 0)
                {
                    MathInfo setValue;
                    if (nxtCond.TypeInstanceList.Count() == 1)
                        setValue = nxtCond.TypeInstanceList.First();
                    else
                        setValue = new MathInfo(NamesCode.List, nxtCond.TypeInstanceList, null, Predefined.TypeType, typeComparer);

                    settings.Add(key, setValue);
                    conditionList.Remove(key);

                    change = true;
                }
            }

            return change;
        }

        private bool SetLeftoverVariablesToDefault()
        {
            HashSet<MathInfo> leftoverVariables = new HashSet<MathInfo>();

            foreach (GenericType nxtGenType in genericTypes.Values)
            {
                MathInfo uniqueType = nxtGenType.UniqueType;
                if (conditionList.Get(uniqueType) == null && !settings.ContainsKey(uniqueType))
                    leftoverVariables.Add(uniqueType);
            }

            foreach (MathInfo leftover in leftoverVariables)
            {
                settings.Add(leftover, GetDefaultValue(leftover));
            }

            return leftoverVariables.Count > 0;
        }

        private MathInfo GetDefaultValue(MathInfo typeVariable)
        {
            if (genericTypes.TryGetValue(typeVariable, out GenericType generic))
            {
                if (generic.DefaultValue != null)
                    return generic.DefaultValue;
            }

            MathInfo defaultValue = GetSettingDefaultValue(typeVariable);

            if (defaultValue != null)
                return defaultValue;

            return Predefined.TypeObject;
        }

        private MathInfo GetSettingDefaultValue(MathInfo typeVariable)
        {
            foreach (MathInfo setVal in settings.Values)
            {
                MathInfo value = SettingDefaultValue(typeVariable, setVal);
                if (value != null)
                    return value;
            }

            return null;
        }

        private MathInfo SettingDefaultValue(MathInfo typeVariable, MathInfo settingExpr)
        {
            if (settingExpr.NameID != NamesCore.TypeIntersection)
            {
                foreach (MathInfo param in settingExpr)
                {
                    MathInfo value = SettingDefaultValue(typeVariable, param);
                    if (value != null)
                        return value;
                }
            }

            return null;
        }

        private IEnumerable<MathInfo> GetLocationExpr (MathInfo expr)
        {
            if (expr.NameID == NamesCore.TypeLocation && expr.ParameterCount == 2)
            {
                yield return expr;
            }

            foreach (MathInfo param in expr)
            {
                foreach (MathInfo locExpr in GetLocationExpr (param))
                    yield return locExpr;
            }

            yield break;
        }

        internal IEnumerable<MathInfo> EqualitySettingList(ITypeComparer typeComparer)
        {
            foreach (KeyValuePair<MathInfo, MathInfo> pair in settings)
            {
                yield return new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(pair.Key,
                    ConvertListsToTypeLists (pair.Value), null, null, null), null, Predefined.TypeBool, typeComparer);
            }
        }

        private MathInfo ConvertListsToTypeLists (MathInfo valueExpr)
        {
            return valueExpr.Rename(NamesCode.List, NamesTest.TypeList) ?? valueExpr;
        }

        internal MathInfo ToSymInstanceList(ITypeComparer typeComparer)
        {
            MathInfo listExpr = new MathInfo(NamesCore.PlainList, conditionList.Items.Select
                (p => p.ToSym(typeComparer)), null, Predefined.TypeVoid, typeComparer);

            if (listExpr.ParameterCount > 0)
            {
                if (listExpr.ParameterCount == 1)
                    listExpr = listExpr.Parameter(1);

                MathInfo instExpr = MathCommon.NewNameExpr("Instances:", typeComparer);

                return new MathInfo(NamesCore.Tree, MathCommon.GetParameters(instExpr,
                    listExpr, null, null, null), null,
                    Predefined.TypeObject, typeComparer);
            }

            return null;
        }

        internal Dictionary<MathInfo, MathInfo> GetSettings()
        {
            return settings;
        }
    }
}
