/*
 * Solves for the type variables of a set of defined terms. It rewrites a list of term pairs
 * (two-sided type constraints) and a list of type conditions (the instances each variable may
 * take) into a dictionary of settings that maps each variable to a type expression. The
 * constructor loads and merges the conditions. Build then builds and refines the pairs, loops over
 * equality and union/intersection steps until nothing changes, picks partial solutions per
 * variable set, and finally substitutes and evaluates the settings. All passes share the settings,
 * pairs, conditions and generic-type dictionary, and MakeSetting keeps settings and pairs
 * substituted with each other. Config can stop Build after any stage, in which case Build returns
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
   {
   internal class TypeVariableSolutionV39
      {
      /// <summary>
      /// Type variables and type locations found in the defined types, plus condition keys for
      /// which IsDotGVariable holds; TypeVariableSets partitions this set when partial solutions
      /// are chosen.
      /// </summary>
      private readonly HashSet<MathInfo> variableList = new HashSet<MathInfo>();
      /// <summary>
      /// The solution under construction: each key is a variable or location, each value the type
      /// expression it is set to. Values may still mention other keys until MakeSubstitutions or
      /// MakeSettingSubstitutions replaces them. Entries are added with Dictionary.Add, which
      /// throws if the key is already present, so a key can be set only once unless it is first
      /// removed, as RefineIntersectionAndUnionInSettings1 does.
      /// </summary>
      private readonly Dictionary<MathInfo, MathInfo> settings = new Dictionary<MathInfo, MathInfo>();
      /// <summary>
      /// Conditions keyed by variable, each listing the instances that variable may take. It is
      /// filled in the constructor and rekeyed by BuildResultTypePairs.
      /// RefineSingleInstanceGenericTypes and AddGenericTypesToSettings shrink it, and Build's
      /// third stage clears it.
      /// </summary>
      private readonly TypeConditionList conditionList = new TypeConditionList();
      private readonly ITypeComparer typeComparer;
      private readonly TypeVariableProvider variableProvider;
      /// <summary>
      /// Taken from DefinedTerms.GenericTypes. BuildResultTypePairs and BuildHigherOrderExpression
      /// add the variables they create to it, and BuildCompoundPairs looks up existing DefinedType
      /// objects in it.
      /// </summary>
      private readonly Dictionary<MathInfo, GenericType> genericTypes;
      /// <summary>
      /// Assigned only in BuildPairs, so Pairs and every pair-based step need Build to have
      /// started; Build's third stage clears it again.
      /// </summary>
      private TermPairs pairsList;
      
      /// <summary>
      /// Snapshot taken in BuildPairs after the ResultType pairs are added but before term
      /// equalities are substituted and the terms' own pair expressions are built.
      /// </summary>
      internal TermPairs OriginalPairsList;
      internal TypeConditionList  OriginalConditionList;

      internal IEnumerable<TermPair> Pairs => pairsList.Pairs;
      internal TypeConditionList ConditionList => conditionList;
      internal TypeInferenceConfig Config { get; private set; }
      /// <summary>
      /// Counts the fresh type variables made by BuildHigherOrderExpression since Build reset it;
      /// Build's second-stage loop stops once it reaches TypeInferencerLimits.MaxOrderSubstitution.
      /// </summary>
      public int OrderSubsitutionCount { get; private set; }



      /// <summary>
      /// Static, so one value is shared by every instance: Build raises it to the largest
      /// OrderSubsitutionCount any run has reached.
      /// </summary>
      static int maxOrderSubstitutionFound = 0;


      /// <summary>
      /// Conditions must be in conditionList before MergeConditions runs, because merging looks up
      /// each instance's variables in that same list.
      /// </summary>
      internal TypeVariableSolutionV39(DefinedTerms defined, TypeVariableProvider variableProvider, TypeInferenceConfig config, ITypeComparer typeComparer)
         {
         this.typeComparer = typeComparer;
         this.variableProvider = variableProvider;
         this.genericTypes = defined.GenericTypes;
         this.Config = config;
         conditionList.Add(GetConditions(defined));
         MergeConditions();
         }


      /// <summary>
      /// Yields conditions lazily from all defined terms. It skips terms with no condition list and
      /// conditions with an empty instance list, so later steps can count on each stored condition
      /// having at least one instance.
      /// </summary>
      private IEnumerable<TypeCondition> GetConditions(DefinedTerms defined)
         {
         foreach (TermTypeInfo nxtInfo in defined.Values)
            {
            if (nxtInfo.Conditions != null)
               {
               foreach (TypeCondition nxtCondition in nxtInfo.Conditions)
                  {
                  if (nxtCondition.TypeInstanceList.Count() > 0)
                     {
                     yield return nxtCondition;
                     }
                  }
               }
            }
         }


      /// <summary>
      /// A single pass in list order; each condition is expanded against the conditions as they
      /// stand at that moment.
      /// </summary>
      private void MergeConditions()
         {
         foreach (TypeCondition nxtCondition in conditionList.Items)
            {
            MergeCondition(nxtCondition);
            }
         }


      /// <summary>
      /// Rebuilds a condition's instances by expanding every variable in them that has its own
      /// condition. For each instance and each distinct such variable, one copy of the instance is
      /// added per instance of that variable's condition, with the variable replaced. Instances
      /// with no conditioned variable are kept as they are. Example: g allows {List(h), Int} and h
      /// allows {A, B}, so g becomes {List(A), List(B), Int}. The HashSet drops duplicate results,
      /// and Update is skipped when nothing was expanded.
      /// </summary>
      private void MergeCondition(TypeCondition condition)
         {
         bool doUpdate = false;
         HashSet<MathInfo> instanceList = new HashSet<MathInfo>();
         foreach (MathInfo nxtInstance in condition.TypeInstanceList)
            {
            bool didInstanceMerge = false;
            foreach(MathInfo nxtKey in nxtInstance.GetTypeVariables().Distinct())
               {
               TypeCondition existingCondition = conditionList.Get(nxtKey);
               if (existingCondition != null)
                  {
                  foreach(MathInfo existing in existingCondition.TypeInstanceList)
                     {
                     instanceList.Add(nxtInstance.ReplaceMatching(nxtKey, existing));
                     }
                  doUpdate = true;
                  didInstanceMerge = true;
                  }
               }
            if (!didInstanceMerge)
               {
               instanceList.Add(nxtInstance);
               }
            }
         if (doUpdate)
            {
            condition.Update(instanceList);
            }
         }


      /// <summary>
      /// Bundles the original pairs, the settings and the conditions into one TypeData for the
      /// caller.
      /// </summary>
      internal TypeData GetData()
         {
         return new TypeData()
            {
            OriginalPairsList = this.OriginalPairsList,
            TypeVariableSettings = settings,
            ConditionList = conditionList,
            };
         }



      /// <summary>
      /// Runs the solver in four timed stages and returns false as soon as Config reports a stage
      /// limit. It returns true only if every stage finished and Config does not stop at
      /// RefineResults. The order matters: pairs must exist before the variable list and the
      /// refinements are built, the settings loop needs the refined pairs, and partial solutions
      /// and condition-based settings are made before the condition and pair lists are cleared.
      /// </summary>
      internal bool Build(DefinedTerms defined)
         {
         var timer = SymTimer.Start("BuildTermPairs");
         // BuildPairs assigns pairsList, so it must run before any other step that touches the
         // pairs.
         this.BuildPairs(defined.Values, defined.RequiredDefinedType, typeComparer);

         this.BuildVariableList(defined.Values);
         pairsList.RemoveUnneededTermPairs();
         timer.Stop();

         if (Config.Done(TypeInferenceProcessing.TermPairs))
            {
            return false;
            }


         timer = SymTimer.Start("Build1");

         // First stage: one-shot refinements that either turn a uniquely constrained variable into
         // a setting or merge or drop redundant pairs before the iterative loop starts.
         pairsList.SimplifyTermPairs(typeComparer);

         RefineMultipleExplicit();
         RefineOnlyOnceVariables();
         RefineOnceOnEachSide();
         RefineObjectOrder();
         RefineSingleInstanceGenericTypes();

         pairsList.RemoveUnneededTermPairs();

         // Settings and substitutions made above can leave compound pairs, which are split into
         // simpler subtype pairs before the loop.
         pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer);
         timer.Stop();

         if (Config.Done(TypeInferenceProcessing.RefineOrder))
            {
            return false;
            }


         timer = SymTimer.Start("Build2");

         this.OrderSubsitutionCount = 0;

         // Each pass runs the steps in this order and sets doBreak when any of them reports a
         // change. The loop repeats while something changed and fewer than MaxOrderSubstitution
         // fresh variables have been made, since RefineResultTypePairs and RefineDotRVariable can
         // add variables on every pass. Config.Step and Config.Done between steps let a step
         // budget end the whole Build with false.
         bool doBreak;
         do
            {
            doBreak = false;

            NamedTimer stepTimer = SymTimer.Start("Build2-a");
            // RefineResultTypePairs can set variables to new To expressions, so compound pairs are
            // decomposed again straight away.
            if(RefineResultTypePairs())
               {
               pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer);
               doBreak = true;
               }
            stepTimer.Stop();


            stepTimer = SymTimer.Start("Build2-b");
            if (this.BuildLeftOnlyEqualities())
               {
               doBreak = true;
               }
            stepTimer.Stop();

            Config.Step();
            if (Config.Done())
               {
               return false;
               }

            stepTimer = SymTimer.Start("Build2-c");
            // The .R and split steps run twice per pass, once after the left-only equalities and
            // once after the type-variable equalities, so settings just made are split before the
            // next step reads them.
            if (this.RefineDotRInIntersectionAndUnionSettings())
               {
               doBreak = true;
               }

            if (this.RefineIntersectionAndUnionInSettings1())
               {
               doBreak = true;
               }
            stepTimer.Stop();

            Config.Step();
            if (Config.Done())
               {
               return false;
               }

            stepTimer = SymTimer.Start("Build2-d");
            if (this.BuildTypeVariableEqualities())
               {
               doBreak = true;
               }
            stepTimer.Stop();


            Config.Step();
            if (Config.Done())
               {
               return false;
               }
            stepTimer = SymTimer.Start("Build2-e");
            if (this.RefineDotRInIntersectionAndUnionSettings())
               {
               doBreak = true;
               }

            if (this.RefineIntersectionAndUnionInSettings1())
               {
               doBreak = true;
               }
            stepTimer.Stop();

            Config.Step();
            if (Config.Done())
               {
               return false;
               }

            stepTimer = SymTimer.Start("Build2-f");
            if (this.SimplifySettings())
               {
               doBreak = true;
               }

            if (this.RefineIntersectionAndUnionInTermPairs())
               { 
               doBreak = true;
               }
            stepTimer.Stop();

            Config.Step();
            if (Config.Done())
               {
               return false;
               }
            }
         while (doBreak && (OrderSubsitutionCount < TypeInferencerLimits.MaxOrderSubstitution));

         if (OrderSubsitutionCount > maxOrderSubstitutionFound)
            {
            maxOrderSubstitutionFound = OrderSubsitutionCount;
            }
         // After the loop: a final decomposition, then ResultType left sides are evaluated away
         // and the settings are simplified once more.
         pairsList.RefineCompoundPairs(genericTypes,Config, typeComparer);

         this.RemoveResultTypeFromPairs();
         SimplifySettings();
         timer.Stop();

         if (Config.Done(TypeInferenceProcessing.RefineTermPairs))
            {
            return false;
            }

         timer = SymTimer.Start("Build3");


         // Third stage: variables mentioned in settings that have no condition and no setting
         // default to Object, and MakeSubstitutions then pushes these into the other settings.
         if (SetLeftoverVariablesToObject())
            {
            MakeSubstitutions();
            }


         // Partial solutions are chosen while conditions and pairs still exist, because
         // TypeVariableSet and TypePartialSolution are built from both.
         RefinePartialSolutions();

         

         pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer);
         this.BuildTypeVariableEqualities();

         // Conditions whose key no setting key mentions become settings. Clearing afterwards means
         // the fourth stage, and ToSymInstanceList, see no conditions and no pairs.
         if (AddGenericTypesToSettings())
            {
            MakeSubstitutions();
            }
         conditionList.Clear();
         this.pairsList.Clear();
         timer.Stop();

         if (Config.Done(TypeInferenceProcessing.RefineTermPairs2))
            {
            return false;
            }


         // Fourth stage: Object defaulting runs again, because partial solutions and condition
         // settings can bring in new variables; then the unions left in settings are evaluated.
         timer = SymTimer.Start("Build4");
          
            if (SetLeftoverVariablesToObject())
               {
               MakeSubstitutions();
               }


         this.EvaluateUnionsInSettings();


         timer.Stop();


         if (Config.Done(TypeInferenceProcessing.RefineTermPairs3))
            {
            return false;
            }


         return !Config.Done(TypeInferenceProcessing.RefineResults);
         }


      /// <summary>
      /// Chooses settings from the instances each TypeVariableSet allows. For each set, a base
      /// TypePartialSolution is built once, then one solution per candidate instance, and only the
      /// best ones are kept. All sets are scored before any setting changes, so every set sees the
      /// same settings. The kept solutions are then merged per key and applied to the settings and
      /// the pairs.
      /// </summary>
      private void RefinePartialSolutions()
         {
         Dictionary<MathInfo, HashSet<MathInfo>> solutionMap = new Dictionary<MathInfo, HashSet<MathInfo>>();
         Dictionary<TypeVariableSet, List<TypePartialSolution>> solutionSetMap = new Dictionary<TypeVariableSet, List<TypePartialSolution>>();
         
         foreach (TypeVariableSet nxtSet in TypeVariableSets())
            {
            if(Config.Done())
               {
               break;
               }
            // Per set, all solutions with zero inconsistencies are kept; otherwise only the first
            // one found at the lowest count. Example with counts 3, 1, 1, 0, 0: after 3 the list
            // is [3]. The first 1 clears it and is added, and the second 1 is skipped because the
            // list is non-empty and its count is not zero. The first 0 clears the list and is
            // added, then the second 0 is added, leaving both zero solutions.
            int solutionInconsistencies = int.MaxValue;
            TypePartialSolution basicPartialSolution = new TypePartialSolution(nxtSet, settings.Values, pairsList, typeComparer);
            foreach (MathInfo nxtInstance in nxtSet.TypeSetInstances())
               {
               if (Config.Done())
                  {
                  break;
                  }
               TypePartialSolution nxtPartialSolution = new TypePartialSolution(basicPartialSolution, nxtInstance);
               if (nxtPartialSolution.Inconsistencies <= solutionInconsistencies)
                  {
                  if (!solutionSetMap.ContainsKey(nxtSet))
                     {
                     solutionSetMap.Add(nxtSet, new List<TypePartialSolution>());
                     }
                  if (nxtPartialSolution.Inconsistencies < solutionInconsistencies)
                     {
                     solutionInconsistencies = nxtPartialSolution.Inconsistencies;
                     solutionSetMap[nxtSet].Clear();
                     }

                  if(nxtPartialSolution.Inconsistencies == 0 || solutionSetMap[nxtSet].Count == 0)
                     {
                     solutionSetMap[nxtSet].Add(nxtPartialSolution);
                     }
                  }
               }
            }

         // Gathers, per key, every value proposed by any kept solution. List values are spread
         // into their elements and null values are ignored, so a key can end with an empty set and
         // then gets no setting.
         foreach (List<TypePartialSolution> nxtSolutionList in solutionSetMap.Values)
            {
            foreach (TypePartialSolution nxtSolution in nxtSolutionList)
               {
               foreach (MathInfo nxtKey in nxtSolution.Solution.Keys)
                  {
                  if (!solutionMap.ContainsKey(nxtKey))
                     {
                     solutionMap.Add(nxtKey, new HashSet<MathInfo>());
                     }
                  MathInfo nxtLHSExpr = nxtSolution.Solution[nxtKey];
                  if (nxtLHSExpr != null)
                     {
                     if(nxtLHSExpr.NameID == NamesCode.List)
                        {
                        foreach(MathInfo nxtExp in nxtLHSExpr)
                           {
                           solutionMap[nxtKey].Add(nxtExp);
                           }
                        }
                     else
                        {
                        solutionMap[nxtKey].Add(nxtLHSExpr);
                        }
                     }
                  }
               }
            }
         // Keys with more nodes go first, then by name, so compound keys are substituted before
         // the simpler keys inside them and the order is repeatable. One distinct value becomes
         // the setting itself; several become a List of them.
         foreach (MathInfo nxtKey in solutionMap.Keys.OrderByDescending(key => key.Nodes).ThenBy(key=> MathCommon.NameList.GetName(key.NameID)))
            {
            MathInfo setting = null;
            HashSet<MathInfo> rhsSet = solutionMap[nxtKey];
            if(rhsSet.Count == 1)
               {
               setting = rhsSet.First();
               }
            else if(rhsSet.Count > 1)
               {
               setting = new MathInfo(NamesCode.List, rhsSet, null, Predefined.TypeType, typeComparer);
               }
            if (setting != null)
               {
               MakeSettingSubstitutions(nxtKey, setting);
               // Only type variables and locations are stored as settings; any other key is
               // substituted into settings and pairs without being recorded. Dictionary.Add throws
               // if the key already has a setting.
               if (nxtKey.IsTypeVariable || nxtKey.NameID == NamesCore.TypeLocation)
                  {
                  settings.Add(nxtKey, setting);
                  }

               // ToList copies the matching pairs because MakeSubstitutionsInTermPair removes and
               // re-adds them.
               foreach(TermPair nxtPair in pairsList.Pairs.Where(nxtPair => nxtPair.Contains(nxtKey)).ToList())
                  {
                  MakeSubstitutionsInTermPair(nxtPair);
                  }
               }
            }
         }


      private int KeyOrder(MathInfo key)
         {
         int order = key.NameID;
         foreach(MathInfo nxtParam in key)
            {
            order += KeyOrder(nxtParam);
            }
         return order;
         }


      /// <summary>
      /// Repeatedly finds the first Union anywhere in any setting value and evaluates it, using
      /// Object when evaluation gives null. The result is then substituted for that Union in every
      /// setting, until no setting holds a Union. Each round rescans all settings, because one
      /// substitution can change several settings at once.
      /// </summary>
      private void EvaluateUnionsInSettings()
         {
         MathInfo unionExpr = this.settings.Values.Select(s=> this.GetUnion(s)).Where(union=> union != null).FirstOrDefault();
         while(unionExpr != null)
            {
            MathInfo resultExpr = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(unionExpr, typeComparer) ??  Predefined.TypeObject;

            MakeSettingSubstitutions(unionExpr, resultExpr);
            unionExpr = this.settings.Values.Select(s => this.GetUnion(s)).Where(union => union != null).FirstOrDefault();
            }
         }


      /// <summary>
      /// Pre-order search that returns the expression itself if it is a Union, so an outer Union is
      /// found before any Union nested in it. Otherwise it returns the first Union among the
      /// parameters, left to right, or null if there is none.
      /// </summary>
      private MathInfo GetUnion(MathInfo typeExpr)
         {
         if(typeExpr.NameID == NamesCore.TypeUnion)
            {
            return typeExpr;
            }
         foreach(MathInfo param in typeExpr.Parameters)
            {
            MathInfo unionExpr = GetUnion(param);
            if(unionExpr != null)
               {
               return unionExpr;
               }
            }
         return null;
         }
      /// <summary>
      /// Lazily partitions variableList into TypeVariableSets. Each round seeds a set with an
      /// arbitrary remaining variable and lets the set update remainingVariables, then yields it.
      /// The seed and the set's members are removed only when the next set is requested. Because
      /// the sequence is lazy, each set is built from the settings and pairs as they stand at that
      /// moment, and it ends early when Config is done.
      /// </summary>
      private IEnumerable<TypeVariableSet> TypeVariableSets()
         {
         HashSet<MathInfo> remainingVariables = new HashSet<MathInfo>(variableList);
         MathInfo nxtRemainingVariable = remainingVariables.FirstOrDefault();
         while (nxtRemainingVariable!= null)
            {
            if(Config.Done())
               {
               break;
               }

            TypeVariableSet nxtSet = new TypeVariableSet(nxtRemainingVariable, settings.Values, pairsList.Pairs, conditionList, typeComparer);
            nxtSet.UpdateVariableList(remainingVariables);
            yield return nxtSet;

            remainingVariables.Remove(nxtRemainingVariable);
            foreach(MathInfo otherSetVariable in nxtSet.TypeVariableList)
               {
               remainingVariables.Remove(otherSetVariable);
               }

            nxtRemainingVariable = remainingVariables.FirstOrDefault();
            }
         }


      /// <summary>
      /// For each setting, splits out a union or intersection involving ResultType-category
      /// variables. Unset ResultType variables among the split expression's direct parameters may
      /// be set: those for which IsDotRVariable holds and that do not occur in the new setting
      /// expression get a To chain as deep as that expression's map order. Keys are copied first
      /// because RefineDotRVariable adds settings. Returns true if any variable was set.
      /// </summary>
      private bool RefineDotRInIntersectionAndUnionSettings()
         {

         HashSet<TypeCategory> resultTypeCategories = new HashSet<TypeCategory> { TypeCategory.ResultType };
         bool isSetChanged = false;
         foreach (MathInfo key in settings.Keys.ToList())
            {
            if (Config.Done())
               {
               break;
               }
            MathInfo valueExpr = settings[key];
            SplitUnionIntersection intersectionSplit = new SplitUnionIntersection(valueExpr, resultTypeCategories, settings, typeComparer);
            if (intersectionSplit.ProcessExpr != null)
               {
               HashSet<MathInfo> remainingVars = this.GetRemainingTypeVariables(intersectionSplit.ProcessExpr, resultTypeCategories);
               if (intersectionSplit.TypeVariables.Count > 0 && intersectionSplit.NewSettingExpr != null)
                  {
                  foreach (MathInfo nxtVariable in remainingVars)
                     {
                     if (!intersectionSplit.NewSettingExpr.Contains(nxtVariable) && TypeVariableProvider.IsDotRVariable(nxtVariable))
                        {
                        if (RefineDotRVariable(nxtVariable, intersectionSplit.NewSettingExpr))
                           {
                           isSetChanged = true;
                           }
                        }
                     }

                  }
               }
            }
         return isSetChanged;
         }


      /// <summary>
      /// Splits unions and intersections in settings that mention TypeVariable or UndefinedVariable
      /// variables. When the split yields a replacement expression, each split variable not in it
      /// gets a new pair (replacement, variable), and any existing setting of that variable is
      /// moved back into a pair. The split part of the setting is then replaced. Without a
      /// replacement the split variables are chained to each other, and only the first kind of
      /// change makes the method return true.
      /// </summary>
      private bool RefineIntersectionAndUnionInSettings1()
         {

         HashSet<TypeCategory> replaceCategories = new HashSet<TypeCategory> { TypeCategory.TypeVariable, TypeCategory.UndefinedVariable };
         bool isSettingSplit = false;
         foreach (MathInfo key in settings.Keys.ToList())
            {
            if (Config.Done())
               {
               break;
               }

            // An earlier iteration may have removed this key when demoting a variable's setting,
            // so it is checked again.
            if (!settings.ContainsKey(key))
               {
               continue;
               }
            MathInfo valueExpr = settings[key];
            SplitUnionIntersection intersectionSplit = new SplitUnionIntersection(valueExpr, replaceCategories, settings, typeComparer);
            if (intersectionSplit.TypeVariables.Count > 0)
               {
               if (intersectionSplit.NewSettingExpr != null)
                  {
                  foreach (MathInfo typeVariable in intersectionSplit.TypeVariables)
                     {
                     if (!intersectionSplit.NewSettingExpr.Contains(typeVariable))
                        {
                        // Removing the old setting moves its constraint back into the pairs, so
                        // later equality steps can combine it with the new pair instead of
                        // dropping it.
                        if (settings.ContainsKey(typeVariable))
                           {
                           MathInfo existingSetting = settings[typeVariable];
                           this.pairsList.AddPair(new TermPair(existingSetting, typeVariable, typeComparer));
                           settings.Remove(typeVariable);
                           }

                        pairsList.AddPair(new TermPair(intersectionSplit.NewSettingExpr, typeVariable, typeComparer));

                        // valueExpr is the value read before the loop, so with several variables
                        // the replacement is recomputed from that same value each time.
                        this.settings[key] = valueExpr.ReplaceMatching(intersectionSplit.ProcessExpr, intersectionSplit.NewSettingExpr);
                        isSettingSplit = true;
                        }
                     }
                  }

               else
                  {
                  // Chains the variables in order: for a, b, c, a is set to b and then b to c, so
                  // all become equal through substitution. The queue holds at least one element,
                  // since TypeVariables.Count > 0 was checked.
                  Queue<MathInfo> variableList = new Queue<MathInfo>(intersectionSplit.TypeVariables);
                  MathInfo variable = variableList.Dequeue();
                  while (variableList.Count > 0)
                     {
                     MathInfo nxtVariable = variableList.Dequeue();
                     this.MakeSetting(variable, nxtVariable);
                     variable = nxtVariable;
                     }
                  }
               }
            }
         return isSettingSplit;
         }


      /// <summary>
      /// For each generic type whose unique type satisfies IsDotUVariable or IsDotVVariable,
      /// collapses several explicit bounds into one pair, handling the right side first and then
      /// the left side.
      /// </summary>
      private void RefineMultipleExplicit()
         {
         foreach (KeyValuePair<MathInfo, GenericType> kvp in genericTypes)
            {
            if (TypeVariableProvider.IsDotUVariable(kvp.Value.UniqueType) || TypeVariableProvider.IsDotVVariable(kvp.Value.UniqueType))
               {
               RefineMultipleExplicitRight(kvp.Value);
               RefineMultipleExplicitLeft(kvp.Value);
               }
            }
         }


      /// <summary>
      /// Collects pairs with the variable as the whole right side and an explicit left side. With
      /// two or more, their left types are joined in a Union and evaluated. If that gives a type
      /// other than null or Null, the first pair's left side becomes that type and the others are
      /// removed. Example: (Int, u) and (Real, u) become one pair whose left side is the evaluated
      /// Union of Int and Real. Pairs are collected before any is removed, so the list is not
      /// changed while it is enumerated.
      /// </summary>
      private void RefineMultipleExplicitLeft(GenericType typeVariable)
         {

         List<TermPair> partialSolutionTerms = null;
         foreach (TermPair nxtTermPair in this.pairsList.Pairs)
            {
            if (typeVariable.UniqueType.IsSameAs(nxtTermPair.RHSType.UniqueType) && nxtTermPair.LHSType.Category == TypeCategory.ExplicitType)
               {
               if (partialSolutionTerms == null)
                  {
                  partialSolutionTerms = new List<TermPair>();
                  }
               partialSolutionTerms.Add(nxtTermPair);
               }
            }

         if (partialSolutionTerms != null && partialSolutionTerms.Count > 1)
            {
            MathInfo single = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(new MathInfo(NamesCore.TypeUnion, partialSolutionTerms.Select(p => p.LHSType.UniqueType), null, Predefined.TypeType, typeComparer), typeComparer);
            if (single != null && !single.IsSameAs(Predefined.TypeNull))
               {
               for (int count = 0; count < partialSolutionTerms.Count; count++)
                  {
                  TermPair nxtTermPair = partialSolutionTerms[count];
                  if (count == 0)
                     {
                     DefinedType newDefinedType = new DefinedType(single, typeComparer);
                     newDefinedType.InitializeUniqueTypes();
                     nxtTermPair.ReplaceLHSType(newDefinedType);
                     }
                  else
                     {
                     this.pairsList.RemovePair(nxtTermPair);
                     }
                  }
               }
            }
         }


      /// <summary>
      /// Mirror of RefineMultipleExplicitLeft for pairs with the variable as the whole left side
      /// and explicit right sides. The right types are combined in an Intersection, and only the
      /// first pair's right side is replaced.
      /// </summary>
      private void RefineMultipleExplicitRight(GenericType typeVariable)
         {
         List<TermPair> partialSolutionTerms = null;
         foreach (TermPair nxtTermPair in this.pairsList.Pairs)
            {
            if (typeVariable.UniqueType.IsSameAs(nxtTermPair.LHSType.UniqueType) && nxtTermPair.RHSType.Category == TypeCategory.ExplicitType)
               {
               if (partialSolutionTerms == null)
                  {
                  partialSolutionTerms = new List<TermPair>();
                  }
               partialSolutionTerms.Add(nxtTermPair);
               }
            }

         if (partialSolutionTerms != null && partialSolutionTerms.Count > 1)
            {
            MathInfo single = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(new MathInfo(NamesCore.TypeIntersection, partialSolutionTerms.Select(p => p.RHSType.UniqueType), null, Predefined.TypeType, typeComparer), typeComparer);

            if (single != null && !single.IsSameAs(Predefined.TypeNull))
               {
               for (int count = 0; count < partialSolutionTerms.Count; count++)
                  {
                  TermPair nxtTermPair = partialSolutionTerms[count];
                  if (count == 0)
                     {
                     DefinedType newDefinedType = new DefinedType(single, typeComparer);
                     newDefinedType.InitializeUniqueTypes();
                     nxtTermPair.ReplaceRHSParameter(newDefinedType);
                     }
                  else
                     {
                     this.pairsList.RemovePair(nxtTermPair);
                     }
                  }
               }

            }
         }




      /// <summary>
      /// For generic types satisfying IsDotUVariable or IsDotVVariable, handles a variable that
      /// occurs in exactly one pair, as a whole side and nowhere else. It is set to the other side
      /// of that pair, and the pair is removed; the left-side check is tried first. Example: with
      /// pairs (u, Int) and (a, b), u becomes Int and (u, Int) is dropped; an extra pair (List(u),
      /// c) would block this.
      /// </summary>
      private void RefineOnlyOnceVariables()
         {
         foreach(KeyValuePair<MathInfo, GenericType> kvp in genericTypes)
            {
            if(TypeVariableProvider.IsDotUVariable(kvp.Value.UniqueType) || TypeVariableProvider.IsDotVVariable(kvp.Value.UniqueType)) 
               {
               TermPair pair = CanRefineLeftOnlyOnce(kvp.Value);
               if (pair != null)
                  {
                  this.pairsList.RemovePair(pair);
                  settings.Add(kvp.Key, pair.RHSType.UniqueType);
                  }
               else
                  {
                  pair = CanRefineRightOnlyOnce(kvp.Value);
                  if(pair != null)
                     {
                     this.pairsList.RemovePair(pair);
                     settings.Add(kvp.Key, pair.LHSType.UniqueType);
                     }
                  }
               }
            }
         }


      /// <summary>
      /// Returns the single pair whose right side is exactly the variable. It returns null if there
      /// is no such pair, if there is a second one, or if any other pair mentions the variable
      /// anywhere on either side.
      /// </summary>
      private TermPair CanRefineRightOnlyOnce(GenericType typeVariable)
         {
         bool isCanRefine = true;
         TermPair otherPair = null;
         foreach(TermPair nxtPair in this.pairsList.Pairs)
            {
            if(nxtPair.RHSType.UniqueType.IsSameAs(typeVariable.UniqueType))
               {
               if(otherPair == null)
                  {
                  otherPair = nxtPair;
                  }
               else
                  {
                  isCanRefine = false;
                  break;
                  }
               }
            else
               {
               if(nxtPair.LHSType.UniqueType.Contains(typeVariable.UniqueType) || nxtPair.RHSType.UniqueType.Contains(typeVariable.UniqueType))
                  {
                  isCanRefine = false;
                  break;
                  }
               }
            }
         return isCanRefine ? otherPair : null;
         }


      /// <summary>
      /// Left-side counterpart of CanRefineRightOnlyOnce, with the same null results.
      /// </summary>
      private TermPair CanRefineLeftOnlyOnce(GenericType typeVariable)
         {
         bool canIrefine = true;
         TermPair otherPair = null;
         foreach (TermPair nxtPair in this.pairsList.Pairs)
            {
            if (nxtPair.LHSType.UniqueType.IsSameAs(typeVariable.UniqueType))
               {
               if (otherPair == null)
                  {
                  otherPair = nxtPair;
                  }
               else
                  {
                  canIrefine = false;
                  break;
                  }
               }
            else
               {
               if (nxtPair.LHSType.UniqueType.Contains(typeVariable.UniqueType) || nxtPair.RHSType.UniqueType.Contains(typeVariable.UniqueType))
                  {
                  canIrefine = false;
                  break;
                  }
               }
            }
         return canIrefine ? otherPair: null;
         }



      /// <summary>
      /// Eliminates each variable used once as a whole left side, (a, X), and once as a whole right
      /// side, (Y, a), and nowhere else. The left pair is removed and X is substituted for a in the
      /// other pairs, so the right pair becomes (Y, X). The variable is then set to Y. Example: (a,
      /// Number) and (Int, a) leave the pair (Int, Number) and the setting a = Int.
      /// </summary>
      private void RefineOnceOnEachSide()
         {
         foreach (KeyValuePair<MathInfo, GenericType> kvp in this.genericTypes)
            {
            if (CanRefineOnceOnEachSide(kvp.Value))
               {

               bool isCanRefine = true;
               TermPair rhsUsedOnceTerm = null;
               TermPair lhsUsedOnceTerm = null;
               foreach (TermPair nxtPair in this.pairsList.Pairs)
                  {
                  // Only the first exact match on each side is recorded. A second exact match on
                  // the same side, or any occurrence nested inside a side, reaches the Contains
                  // check and cancels the elimination.
                  if (lhsUsedOnceTerm == null && nxtPair.LHSType.UniqueType.IsSameAs(kvp.Key))
                     {
                     lhsUsedOnceTerm = nxtPair;
                     }
                  else if (rhsUsedOnceTerm == null && nxtPair.RHSType.UniqueType.IsSameAs(kvp.Key))
                     {
                     rhsUsedOnceTerm = nxtPair;
                     }
                  else
                     {
                     if (nxtPair.LHSType.UniqueType.Contains(kvp.Key) || nxtPair.RHSType.UniqueType.Contains(kvp.Key))
                        {
                        isCanRefine = false;
                        break;
                        }
                     }
                  }

               if (isCanRefine && lhsUsedOnceTerm != null && rhsUsedOnceTerm != null)
                  {
                  pairsList.RemovePair(lhsUsedOnceTerm);
                  pairsList.SubstituteIntoPairs(kvp.Key, lhsUsedOnceTerm.RHSType.UniqueType, typeComparer);
                  // Settings that already mention the variable receive Y before the variable's own
                  // setting is added.
                  MakeSettingSubstitutions(kvp.Key, rhsUsedOnceTerm.LHSType.UniqueType);
                  settings.Add(kvp.Key, rhsUsedOnceTerm.LHSType.UniqueType);
                  }
               }
            }
         }


      /// <summary>
      /// ResultType and GenericType variables are excluded from once-on-each-side elimination;
      /// every other category qualifies.
      /// </summary>
      private bool CanRefineOnceOnEachSide(GenericType typeVariable)
         {
         if (typeVariable.Category == TypeCategory.ResultType || typeVariable.Category == TypeCategory.GenericType)
            {
            return false;
            }
         return true; 
         }


      /// <summary>
      /// TypeObjectOrder picks variables to set to Object and pairs it marks invalid. The variables
      /// are substituted into the pairs and recorded as settings, and then the invalid pairs are
      /// removed.
      /// </summary>
      private void RefineObjectOrder()
         {
         TypeObjectOrder objectOrder = new TypeObjectOrder(pairsList.Pairs, typeComparer);
         foreach(MathInfo nxtVariableExpr in objectOrder.ObjectOrderVariables)
            {
            pairsList.SubstituteIntoPairs(nxtVariableExpr, Predefined.TypeObject, typeComparer);
            settings.Add(nxtVariableExpr, Predefined.TypeObject);
            }
         foreach(TermPair nxtInvalidTermPair in objectOrder.InvalidTermPairs)
            {
            pairsList.RemovePair(nxtInvalidTermPair);
            }
         }


      /// <summary>
      /// Sets each left-only candidate that has no right pairs to the setting TypePairs builds from
      /// its left pairs. The candidate list is read fully into a queue first, so settings made
      /// during the loop do not change which variables are tried. Returns true if any setting was
      /// made.
      /// </summary>
      private bool BuildLeftOnlyEqualities()
         {
         bool isSettingFound = false;

            Queue<MathInfo> variableList = new Queue<MathInfo>(GetLeftOnlyVariableList());

            while (variableList.Count > 0)
               {
               MathInfo nxtVariable = variableList.Dequeue();
               TypePairs typePairs = new TypePairs(nxtVariable, pairsList);
               if (typePairs.RightPairs.Count == 0)
                  {
                  MathInfo setting = typePairs.BuildLeftSetting(typeComparer);
                  if (setting != null)
                     {
                     MakeSetting(nxtVariable, setting);
                     isSettingFound = true;
                     }
                  }
               }
            return isSettingFound;
         }


      /// <summary>
      /// Candidates are generic types satisfying IsDotUVariable or IsDotVVariable. Those satisfying
      /// IsDotRVariable qualify only when they have no condition and appear in no pair whose left
      /// side contains ResultType.
      /// </summary>
      private IEnumerable<MathInfo> GetLeftOnlyVariableList()
         {
             foreach (GenericType nxtType in this.genericTypes.Values)
            {
            if (TypeVariableProvider.IsDotUVariable(nxtType.UniqueType))
               {
               yield return nxtType.UniqueType;
               }
            else if (TypeVariableProvider.IsDotVVariable(nxtType.UniqueType))
               {
               yield return nxtType.UniqueType;                    
               }
            else if (TypeVariableProvider.IsDotRVariable(nxtType.UniqueType)
               && conditionList.Get(nxtType.UniqueType) == null
               && !this.IsInResultType(nxtType.UniqueType))
               {
               yield return nxtType.UniqueType;
               }        
            }
         }

      /// <summary>
      /// True when some pair's left side contains both a ResultType node and the given type.
      /// </summary>
      private bool IsInResultType(MathInfo uniqueType)
         {
         
         foreach(TermPair nxtPair in this.pairsList.Pairs)
            {
            if (nxtPair.LHSType.UniqueType.Contains(NamesCore.ResultType) && nxtPair.LHSType.UniqueType.Contains(uniqueType))
               {
               return true;
               }
            }
         return false;
         }


      /// <summary>
      /// For each TypeVariable generic type not yet set, tries a setting built from its right pairs
      /// first, then one built from its left pairs. It removes the pairs on the side that gave the
      /// setting. The candidate queue is taken at the start, so variables created during the loop
      /// wait for the next call. Returns true if any setting was made.
      /// </summary>
      private bool BuildTypeVariableEqualities()
         {
         bool isSettingFound = false;

         Queue<MathInfo> variableList = new Queue<MathInfo>(genericTypes.Values.Where(generic => !settings.ContainsKey(generic.UniqueType) && generic.Category == TypeCategory.TypeVariable ).Select(generic => generic.UniqueType));
         while (variableList.Count > 0)
            {
            MathInfo nxtVariable = variableList.Dequeue();

            TypePairs typePairs = new TypePairs(nxtVariable, pairsList);
            MathInfo setting = typePairs.BuildRightSetting(typeComparer);

            if (setting != null)
               {
               MakeSetting(nxtVariable, setting);
               foreach (TermPair nxtRightPair in typePairs.RightPairs)
                  {
                  pairsList.RemovePair(nxtRightPair);
                  }
               isSettingFound = true;
               }
            else
               {
               setting = typePairs.BuildLeftSetting(typeComparer);
               if (setting != null)
                  {
                  NamedTimer timer = SymTimer.Start("BuildTypeVariableEqualities-MakeSetting");
                  MakeSetting(nxtVariable, setting);
                  timer.Stop();

                  timer = SymTimer.Start("BuildTypeVariableEqualities-RemovePairs");
                  foreach (TermPair nxtLeftPair in typePairs.LeftPairs)
                     {
                     pairsList.RemovePair(nxtLeftPair);
                     }
                  timer.Stop();
                  isSettingFound = true;
                  }
               }
            }
         return isSettingFound;
         }

      /// <summary>
      /// Map order of a type expression. For a Union or Intersection it is the largest order among
      /// its operands, found recursively, so Intersection(A, B) with orders 1 and 2 gives 2; any
      /// other expression uses TypeFunctions.CalculateMapOrder.
      /// </summary>
      private int CalculateMapOrder(MathInfo expression)
         {
         int order = 0;
         if (expression.NameID == NamesCore.TypeIntersection || expression.NameID == NamesCore.TypeUnion)
            {
            foreach(MathInfo parameter in expression)
               {
               int paramOrder = CalculateMapOrder(parameter);
               if(paramOrder > order)
                  {
                  order = paramOrder;
                  }
               }
            }
         else
            {
            order = TypeFunctions.CalculateMapOrder(expression);               
            }
         return order;
         }

      /// <summary>
      /// Sets the variable to a To chain as deep as remainingExpr's map order; with order 0 the
      /// variable stays unset and the method returns false.
      /// </summary>
      private bool RefineDotRVariable(MathInfo dotRVariable, MathInfo remainingExpr)
         {
         int mapOrder = CalculateMapOrder(remainingExpr);
         if (mapOrder > 0)
            {
            MathInfo higherOrderExpr = this.BuildHigherOrderExpression(mapOrder);

            this.MakeSetting(dotRVariable, higherOrderExpr);
            return true;
            }
         return false;
         }


      /// <summary>
      /// For each pair whose left side is ResultType(x) with x a type variable, sets x to a To
      /// chain. The chain is as deep as the largest map order found opposite x in any pair. The
      /// queue is a snapshot taken before any setting is made.
      /// </summary>
      private bool RefineResultTypePairs() 
         {
         bool isSettingFound = false;
         Queue<TermPair> termPairList = new Queue<TermPair>(this.pairsList.Pairs.Where(pair => pair.LHSType.UniqueType.NameID == NamesCore.ResultType));
         while (termPairList.Count > 0)
            {
            TermPair nxtTermPair = termPairList.Dequeue();
            if(nxtTermPair.LHSType.UniqueType.ParameterCount == 1)
               {
               MathInfo resultTypeParamType = nxtTermPair.LHSType.UniqueType.Parameter(1);
               if(resultTypeParamType.IsTypeVariable)
                  {
                  int maxOrder = GetMaxOrderInTermPairs(resultTypeParamType);
                  if(maxOrder > 0)
                     {
                     MathInfo higherOrderExpr = this.BuildHigherOrderExpression(maxOrder);

                     this.MakeSetting(resultTypeParamType, higherOrderExpr);
                     isSettingFound = true;
                     }
                  }
               }
            }
         return isSettingFound;
         }


      /// <summary>
      /// Builds a To chain of the given depth that ends in a fresh result-type variable. Each level
      /// makes a fresh type variable, registers it as a TypeVariable generic type and counts it in
      /// OrderSubsitutionCount. Example for order 2: start with R, then T1 gives To(T1, R), then T2
      /// gives To(T2, To(T1, R)). The callers here pass only positive orders.
      /// </summary>
      private MathInfo BuildHigherOrderExpression(int order)
         {
         MathInfo workingExpr = variableProvider.NextResultTypeVariable();
         for (int count = 0; count < order; count++)
            {
            MathInfo nxtVariableExpr = this.variableProvider.NextTypeVariable();
            this.OrderSubsitutionCount += 1;

            GenericType variableType = new GenericType(TypeCategory.TypeVariable, nxtVariableExpr, nxtVariableExpr, typeComparer);
            this.genericTypes.Add(variableType.UniqueType, variableType);
            workingExpr = new MathInfo(NamesTypes.To, MathCommon.GetParameters(nxtVariableExpr, workingExpr, null, null, null), null, Predefined.TypeType, typeComparer);
            }
         return workingExpr;
         }


      /// <summary>
      /// Largest map order among the opposite sides of the pairs in which the variable is a whole
      /// side, or 0 if it never is. Example: pairs (r, X) and (Y, r) give the larger of the orders
      /// of X and Y.
      /// </summary>
      private int GetMaxOrderInTermPairs(MathInfo dotRVariable)
         {
         int order = 0;
         foreach (TermPair nxtPair in this.pairsList.Pairs)
            {
            MathInfo lhsExpr = nxtPair.LHSType.UniqueType;
            MathInfo rhsExpr = nxtPair.RHSType.UniqueType;
            if (dotRVariable.IsSameAs(lhsExpr))
               {
               int newOrder = TypeFunctions.CalculateMapOrder(rhsExpr);
               if (newOrder > order)
                  {
                  order = newOrder;
                  }
               }
            else if (dotRVariable.IsSameAs(rhsExpr))
               {
               int newOrder = TypeFunctions.CalculateMapOrder(lhsExpr);
               if (newOrder > order)
                  {
                  order = newOrder;
                  }
               }
            }

         return order;
         }


      private int CalculateMapOrder(MathInfo typeExpr, Dictionary<MathInfo, int> typeVariableOrder)
         {
         if(typeVariableOrder.ContainsKey(typeExpr))
            {
            return typeVariableOrder[typeExpr];
            }
         if(typeExpr.ParameterCount > 0)
            {
            return typeExpr.Parameters.Sum(p => CalculateMapOrder(p, typeVariableOrder)) + 1;
            }
         return 0;
         }


      /// <summary>
      /// Builds pairsList from the defined terms and required type, adds the ResultType pairs, then
      /// snapshots pairs and conditions. Only after that are each term's equalities recorded as
      /// settings and substituted into the pairs, and its own pair expressions added. The snapshots
      /// therefore hold the pairs from before these were applied.
      /// </summary>
      private void BuildPairs(IEnumerable<TermTypeInfo> definedTerms, DefinedType requiredDefinedType, ITypeComparer typeComparer)
         {
         this.pairsList = new TermPairs(definedTerms, requiredDefinedType, typeComparer);
         BuildResultTypePairs(typeComparer);

         this.OriginalPairsList = new TermPairs(this.pairsList.Pairs);
         this.OriginalConditionList = new TypeConditionList(this.conditionList);

         foreach (TermTypeInfo nxtTermInfo in definedTerms)
            {
            if(nxtTermInfo.Equalities != null)
               {
               foreach (MathInfo nxtVariable in nxtTermInfo.Equalities.Keys)
                  {
                  MathInfo typeExpr = nxtTermInfo.Equalities[nxtVariable];
                  // Dictionary.Add throws if two terms give an equality for the same variable.
                  this.settings.Add(nxtVariable, typeExpr);
                  pairsList.SubstituteIntoPairs(nxtVariable, typeExpr, typeComparer);
                  }
               }

            if (nxtTermInfo.TermPairs != null)
               {
               foreach (MathInfo termPair in nxtTermInfo.TermPairs)
                  {
                  this.pairsList.BuildPair(termPair, typeComparer);
                  }
               }
            }
         }


      /// <summary>
      /// Moves each condition on ResultType(x) onto a fresh GenericType variable g, registered in
      /// genericTypes, and adds the pair (ResultType(x), g). The condition's instances then
      /// constrain g. It iterates over a copy because conditions are removed and added inside the
      /// loop.
      /// </summary>
      private void BuildResultTypePairs(ITypeComparer typeComparer)
         {
         foreach (TypeCondition nxtCondition in new List<TypeCondition>(this.ConditionList.Items))
            {  
            MathInfo lhsExpr = nxtCondition.LhsExpr;
            if (lhsExpr.NameID == NamesCore.ResultType && lhsExpr.ParameterCount == 1)
               {
               MathInfo nxtInputVariableExpr = variableProvider.NextGenericTypeVariable();
               GenericType nxtGenericVariable = new GenericType(new MathInfo(MathCommon.NameList.RegisterName("U", "Variables"), Predefined.TypeType.NameID), TypeCategory.GenericType, nxtInputVariableExpr, typeComparer);
               this.genericTypes.Add(nxtGenericVariable.UniqueType, nxtGenericVariable);

               TypeCondition newCondition = new TypeCondition(nxtGenericVariable.UniqueType, nxtCondition.TypeInstanceList);
               
               ConditionList.Remove(nxtCondition.Key);
               ConditionList.Add(newCondition);

               // A new ResultType expression is built around the same parameter x.
               lhsExpr = new MathInfo(NamesCore.ResultType, MathCommon.GetParameters(lhsExpr.Parameter(1), null, null, null, null), null, Predefined.TypeType, typeComparer);
               pairsList.AddPair(new TermPair(lhsExpr, nxtGenericVariable.UniqueType, typeComparer));
               }
            }
         }


      /// <summary>
      /// Fills variableList with the variables and locations of every defined type, then adds
      /// condition keys for which IsDotGVariable holds. Build calls it after BuildPairs, so the
      /// condition keys already include those set by BuildResultTypePairs.
      /// </summary>
      private void BuildVariableList(IEnumerable<TermTypeInfo> definedTerms)
         {

         foreach (TermTypeInfo termType in definedTerms)
            {
            foreach (DefinedType typeExpr in termType.DefinedTypes.Types)
               {
               MathInfo uniqueType = typeExpr.UniqueType;
               this.AddDefinedType(uniqueType);
               }
            }
         foreach (TypeCondition nxtCondition in this.conditionList.Items)
            {
            if (TypeVariableProvider.IsDotGVariable(nxtCondition.Key))
               {
               this.variableList.Add(nxtCondition.Key);
               }
            }
         }


      /// <summary>
      /// Descends only through To expressions; other compound expressions are not searched.
      /// Example: To(a, To(b, Int)) adds a and b when they are type variables, while List(c) adds
      /// nothing.
      /// </summary>
      private void AddDefinedType(MathInfo typeExpr)
         {
         if (typeExpr.NameID == NamesTypes.To)
            {
            foreach (MathInfo parameter in typeExpr.Parameters)
               {
               this.AddDefinedType(parameter);
               }
            }
         else if (typeExpr.IsTypeVariable || typeExpr.NameID == NamesCore.TypeLocation)
            {
            this.variableList.Add(typeExpr);
            }
         }



      /// <summary>
      /// Decomposes each pair that pairs an explicit type with a map or function type, or two maps,
      /// or two functions, into the subtype pairs from BuildCompoundPairs, and removes the
      /// original. A map paired with a function, and two explicit types, are left alone. The queue
      /// is a snapshot, so pairs added during decomposition wait for a later call. Each
      /// decomposition is one Config step, and the loop ends when Config is done.
      /// </summary>
      internal void RefineCompoundPairs()
         {
         Queue<TermPair> termPairList = new Queue<TermPair>(this.pairsList.Pairs);

         while(termPairList.Count > 0)
            {
            TermPair nxtPair = termPairList.Dequeue();

            if ((nxtPair.RHSType.Category == TypeCategory.ExplicitType && nxtPair.LHSType.Category == TypeCategory.MapType)
               || (nxtPair.RHSType.Category == TypeCategory.MapType && nxtPair.LHSType.Category == TypeCategory.ExplicitType)
               || (nxtPair.RHSType.Category == TypeCategory.MapType && nxtPair.LHSType.Category == TypeCategory.MapType)
               || (nxtPair.RHSType.Category == TypeCategory.ExplicitType && nxtPair.LHSType.Category == TypeCategory.TypeFunction)
               || (nxtPair.RHSType.Category == TypeCategory.TypeFunction && nxtPair.LHSType.Category == TypeCategory.ExplicitType)
               || (nxtPair.RHSType.Category == TypeCategory.TypeFunction && nxtPair.LHSType.Category == TypeCategory.TypeFunction))
               {
               BuildCompoundPairs(nxtPair, typeComparer);
               this.pairsList.RemovePair(nxtPair);
               Config.Step();
               }  
            if(Config.Done())
               {
               break;
               }
            }
         }


      /// <summary>
      /// Turns each Subtype(a, b) condition the comparer derives from the pair into a new pair (a,
      /// b); other condition forms are ignored. A side that is a known generic type reuses that
      /// generic's DefinedType. For a new right side whose UniqueType comes out null, OriginalType
      /// is used in its place.
      /// </summary>
      private void BuildCompoundPairs(TermPair pair, ITypeComparer typeComparer)
         {
         IEnumerable<MathInfo> subtypeConditionList = typeComparer.GetSubtypeConditions(pair.LHSType.UniqueType, pair.RHSType.UniqueType);
         foreach (MathInfo subtypeExpr in subtypeConditionList)
            {
            if (subtypeExpr.NameID == NamesCore.Subtype && subtypeExpr.ParameterCount == 2)
               {
               MathInfo subtypeExpr1 = subtypeExpr.Parameter(1);
               MathInfo subtypeExpr2 = subtypeExpr.Parameter(2);
               DefinedType lhsType = genericTypes.ContainsKey(subtypeExpr1) ? this.genericTypes[subtypeExpr1].Defined : new DefinedType(subtypeExpr1);

               DefinedType rhsType;
               if (genericTypes.ContainsKey(subtypeExpr2))
                  {
                  rhsType = genericTypes[subtypeExpr2].Defined;
                  }
               else
                  {
                  rhsType = new DefinedType(subtypeExpr2, typeComparer);
                  if(rhsType.UniqueType == null)
                     {
                     rhsType.UniqueType = rhsType.OriginalType;
                     }
                  }
               TermPair nxtPair = new TermPair(lhsType, rhsType);
               this.pairsList.AddPair(nxtPair);
               }
            }
         }


      /// <summary>
      /// Each condition with exactly one instance, other than a ResultType condition, is removed
      /// and its key set to that instance. Conditions are copied first because the loop removes
      /// them.
      /// </summary>
      protected bool RefineSingleInstanceGenericTypes()
         {
         bool conditionRemoved = false;
         foreach (TypeCondition nxtCondition in this.conditionList.Items.ToList())
            {
            if (nxtCondition.TypeInstanceList.Count() == 1 && nxtCondition.LhsExpr.NameID != NamesCore.ResultType)
               {
               MathInfo typeInstanceExpr = nxtCondition.TypeInstanceList.Single();
               this.conditionList.Remove(nxtCondition.Key);
               this.MakeSetting(nxtCondition.Key, typeInstanceExpr);
               conditionRemoved = true;
               }
            }
         return conditionRemoved;
         }


      /// <summary>
      /// Splits (X, Intersection(A, B)) into (X, A) and (X, B), and (Union(A, B), Y) into (A, Y)
      /// and (B, Y). A pair with both forms is split on the right only. The new pairs are not in
      /// the queue and are handled by the next call. Returns true if any split was made.
      /// </summary>
      private bool RefineIntersectionAndUnionInTermPairs()
         {
         bool isSplitFound = false;
         Queue<TermPair> termPairList = new Queue<TermPair>(this.pairsList.Pairs);
         while (termPairList.Count > 0)
            {
            TermPair nxtTermPair = termPairList.Dequeue();

            MathInfo lhsExpr = nxtTermPair.LHSType.UniqueType;
            MathInfo rhsExpr = nxtTermPair.RHSType.UniqueType;

            if (rhsExpr.NameID == NamesCore.TypeIntersection && rhsExpr.ParameterCount > 1)
            {
               this.pairsList.RemovePair(nxtTermPair);
               foreach (MathInfo nxtParam in rhsExpr.Parameters)
                  {
                  DefinedType newDefinedType = new DefinedType(nxtParam, typeComparer);
                  newDefinedType.InitializeUniqueTypes();
                  TermPair newPair = new TermPair(nxtTermPair.LHSType, newDefinedType);
                  this.pairsList.AddPair(newPair);
                  }
               isSplitFound = true;
               }
            else if (lhsExpr.NameID == NamesCore.TypeUnion && lhsExpr.ParameterCount > 1)
               {
               this.pairsList.RemovePair(nxtTermPair);
               foreach (MathInfo nxtExpr in lhsExpr.Parameters)
                  {
                  DefinedType newDefinedType = new DefinedType(nxtExpr, typeComparer);
                  newDefinedType.InitializeUniqueTypes();
                  TermPair newPair = new TermPair(newDefinedType, nxtTermPair.RHSType);
                  this.pairsList.AddPair(newPair);
                  }
               isSplitFound = true;
               }
            }
         return isSplitFound;
         }


      /// <summary>
      /// For each key that appears inside some setting value, substitutes its current setting into
      /// all settings; each key is handled once, in dictionary order.
      /// </summary>
      private void MakeSubstitutions()
         {
         foreach (MathInfo nxtKey in settings.Keys.ToList())
            {
            if (this.SettingsContains(nxtKey))
               {
               this.MakeSettingSubstitutions(nxtKey, settings[nxtKey]);
               }
            }
         }


      /// <summary>
      /// True if any setting value contains the expression anywhere.
      /// </summary>
      private bool SettingsContains(MathInfo typeExpr)
         {
         foreach (MathInfo nxtPair in this.settings.Values)
            {
            if (nxtPair.Contains(typeExpr))
               {
               return true;
               }
            }
         return false;
         }


      /// <summary>
      /// Resolves both sides through the settings. Reference comparison detects a change because
      /// MakeTypeSubstitutions returns the same instance when nothing was replaced. A changed pair
      /// is taken out of the list, its changed sides are updated, and it is added back.
      /// </summary>
      private void MakeSubstitutionsInTermPair(TermPair pair)
         {
         MathInfo lhsExpr = this.MakeTypeSubstitutions(pair.LHSType.UniqueType);
         MathInfo rhsExpr = this.MakeTypeSubstitutions(pair.RHSType.UniqueType);
         if ((object)lhsExpr != (object)pair.LHSType.UniqueType || (object)rhsExpr != (object)pair.RHSType.UniqueType)
            {
            pairsList.RemovePair(pair);
            if ((object)lhsExpr != (object)pair.LHSType.UniqueType)
               {
               TermPairs.UpdatePairLHS(pair, lhsExpr, typeComparer);
               }
            if ((object)rhsExpr != (object)pair.RHSType.UniqueType)
               {
               TermPairs.UpdatePairRHS(pair, rhsExpr, typeComparer);
               }
            pairsList.AddPair(pair);
            }
         }


      /// <summary>
      /// Fully resolves an expression against the settings. A key is replaced by its setting, which
      /// is resolved again, so a = b with b = Int yields Int. Otherwise the parameters are resolved
      /// recursively, and the expression is rebuilt and flattened only if one changed; an unchanged
      /// input comes back as the same object. Example: with a = List(b) and b = Int, To(a, c)
      /// becomes To(List(Int), c).
      /// </summary>
      private MathInfo MakeTypeSubstitutions(MathInfo typeExpr)
         {
         if (settings.ContainsKey(typeExpr))
            {
            return MakeTypeSubstitutions(settings[typeExpr]);
            }
         else if (typeExpr.ParameterCount > 0)
            {
            bool isParameterChanged = false;
            List<MathInfo> parameters = new List<MathInfo>();
            foreach (MathInfo nxtParam in typeExpr)
               {
               MathInfo paramMatch = MakeTypeSubstitutions(nxtParam);
               if ((object)paramMatch != (object)nxtParam)
                  {
                  isParameterChanged = true;
                  }
               parameters.Add(paramMatch);
               }

            if (isParameterChanged)
               {
               
               return typeExpr.ReplaceParameterAndType(parameters, typeExpr.ExpressionType, null).Flatten();
               }
            }
         return typeExpr;
         }


      /// <summary>
      /// Replaces every setting with its evaluated form. It reports true whenever evaluation
      /// returns a value, including one equal to the old setting.
      /// </summary>
      private bool SimplifySettings()
         {
         bool isSimplified = false;

         foreach (MathInfo nxtVariable in this.settings.Keys.ToList())
            {
            MathInfo typeExpr = EvaluateTypeSetting(settings[nxtVariable]);
            if (typeExpr != null)
               {
               settings[nxtVariable] = typeExpr;
               isSimplified = true;
               }
            }
         return isSimplified;
         }


      /// <summary>
      /// Evaluates the expression through the comparer. An Intersection that evaluates to Null
      /// becomes Error unless one of its operands is itself Null, so Intersection(X, Null) stays
      /// Null.
      /// </summary>
      private MathInfo EvaluateTypeSetting(MathInfo typeExpr)
         {
         MathInfo evaluateExpr = this.typeComparer.EvaluateType(typeExpr);

         if (typeExpr.NameID == NamesCore.TypeIntersection)
            {
            if (Predefined.TypeNull.IsSameAs(evaluateExpr))
               {
               bool nullInIntersections = false;
               foreach (MathInfo nxtParam in typeExpr.Parameters)
                  {
                  if (nxtParam.IsSameAs(Predefined.TypeNull))
                     {
                     nullInIntersections = true;
                     }
                  }
               if (nullInIntersections == false)
                  {
                  evaluateExpr = Predefined.TypeError;
                  }
               }
            }
         return evaluateExpr;
         }


      /// <summary>
      /// Records variable = settingExpr and keeps settings and pairs consistent with it. Existing
      /// settings are substituted before the new entry is added, so the new value itself is not
      /// rewritten; pairs containing the variable are rewritten afterwards. Dictionary.Add throws
      /// if the variable already has a setting.
      /// </summary>
      private void MakeSetting(MathInfo variable, MathInfo settingExpr)
         {
         MakeSettingSubstitutions(variable, settingExpr);

         this.settings.Add(variable, settingExpr);

         List<TermPair> replacementPairs = this.pairsList.Pairs.Where(nxtPair => nxtPair.Contains(variable)).ToList();
         foreach (TermPair nxtPair in replacementPairs)
            {
            MakeSubstitutionsInTermPair(nxtPair);
            }
         }


      /// <summary>
      /// Returns the direct parameters of expr that are parameterless, unset type variables whose
      /// category is in the given set; nested parameters are not examined.
      /// </summary>
      private HashSet<MathInfo> GetRemainingTypeVariables(MathInfo expr, HashSet<TypeCategory> categories)
         {
         HashSet<MathInfo> list = new HashSet<MathInfo>();
         foreach (MathInfo param in expr.Parameters)
            {
            if (!this.settings.ContainsKey(param) && param.ParameterCount == 0 && param.IsTypeVariable)
               {
               TypeCategory paramCategory = DefinedType.GetVariableCategory(param);
               if (categories.Contains(paramCategory))
                  {
                  list.Add(param);
                  }
               }
            }
         return list;
         }



      private MathInfo GetTypeIntersectionUnionExpression(MathInfo expr)
         {
         foreach (MathInfo param in expr)
            {
            MathInfo paramTypeIntersection = GetTypeIntersectionUnionExpression(param);
            if (paramTypeIntersection != null)
               {
               return paramTypeIntersection;
               }
            }

         if (expr.NameID == NamesCore.TypeIntersection || expr.NameID == NamesCore.TypeUnion)
            {
            return expr;
            }
         return null;
         }


      /// <summary>
      /// Replaces key with setting inside every setting value that contains it and flattens the
      /// result. Values that still hold TypeLocation nodes are reduced with SimplifyLocations. The
      /// keys are copied before any value is reassigned.
      /// </summary>
      private void MakeSettingSubstitutions(MathInfo key, MathInfo setting)
         {
         foreach (MathInfo nxtVariable in this.settings.Keys.ToList())
            {
            MathInfo settingExpr = this.settings[nxtVariable];
            if (settingExpr.Contains(key))
               {
               MathInfo newExpr = settingExpr.ReplaceMatching(key, setting).Flatten();
               if (newExpr.Contains(NamesCore.TypeLocation))
                  {
                  newExpr = SimplifyLocations(newExpr);
                  }
               settings[nxtVariable] = newExpr;
               }
            }
         
         }


      /// <summary>
      /// Resolves TypeLocation(v, at) by turning the second parameter into a MathLocation and
      /// reading v through it, or reading each element when v is a List. If a single v reads as
      /// null, the expression is returned unchanged. Any other expression with parameters is
      /// rebuilt with the same name and type only if some parameter changed.
      /// </summary>
      private MathInfo SimplifyLocations(MathInfo typeExpr)
         {
         if(typeExpr.NameID == NamesCore.TypeLocation && typeExpr.ParameterCount == 2)
            {
            MathLocation location = MathLocation.CreateFromAtExpr(typeExpr.Parameter(2));
            MathInfo variableExpr = typeExpr.Parameter(1);
            MathInfo result;
            if (variableExpr.NameID == NamesCode.List)
               {
               List<MathInfo> newList = new List<MathInfo>();
               foreach(MathInfo nxtParam in variableExpr)
                  {
                  newList.Add(location.Get(nxtParam));
                  }
               result = new MathInfo(NamesCode.List, newList, null, Predefined.TypeType, typeComparer);
               }
            else
               {
               result = location.Get(typeExpr.Parameter(1));
               }
            if (result != null)
               {
               return result;
               }
            }
         else if (typeExpr.ParameterCount > 0)
            {
            bool isParameterChanged = false;
            List<MathInfo> parameters = new List<MathInfo>();
            foreach(MathInfo nxtParam in typeExpr)
               {
               MathInfo paramMatch = SimplifyLocations(nxtParam);
               if((object)paramMatch != (object)nxtParam)
                  {
                  isParameterChanged = true;
                  }
               parameters.Add(paramMatch);
               }
            if(isParameterChanged)
               {
               return new MathInfo(typeExpr.NameID, parameters, null, typeExpr.ExpressionType, typeComparer);
               }
            }
         return typeExpr;
         }


      /// <summary>
      /// For each pair with left side ResultType(x), evaluates the result type of x. If the result
      /// is an unset type variable for which IsDotGVariable does not hold, it is set to the pair's
      /// right side and the pair is removed. Any other non-null result replaces the pair's left
      /// side, and a null result leaves the pair as it is.
      /// </summary>
      private bool RemoveResultTypeFromPairs()
         {
         bool resultTypeRemoved = false;
         Queue<TermPair> termPairList = new Queue<TermPair>(this.pairsList.Pairs);
         while (termPairList.Count > 0)
            {
            TermPair nxtTermPair = termPairList.Dequeue();
            MathInfo lhsType = nxtTermPair.LHSType.UniqueType;
            if (lhsType.NameID == NamesCore.ResultType && lhsType.ParameterCount == 1)
               {
               MathInfo typeExpr = TypeFunctions.EvaluateResultType(lhsType.Parameter(1)); 
               if (typeExpr != null)
                  {
                  if (!settings.ContainsKey(typeExpr) && typeExpr.IsTypeVariable && !TypeVariableProvider.IsDotGVariable(typeExpr))
                     {
                     MathInfo rhsExpr = nxtTermPair.RHSType.UniqueType;
                     this.pairsList.RemovePair(nxtTermPair);
                     this.MakeSetting(typeExpr, rhsExpr);
                     resultTypeRemoved = true;
                     }
                  else
                     {
                     TermPairs.UpdatePairLHS(nxtTermPair, typeExpr, typeComparer);
                     resultTypeRemoved = true;
                     }
                  }
               }
            }
         return resultTypeRemoved;
         }


      /// <summary>
      /// Turns each condition whose key appears in no setting key into a setting and removes the
      /// condition. The setting is the single instance itself, or a List of all the instances. It
      /// iterates over a copy because conditions are removed.
      /// </summary>
      private bool AddGenericTypesToSettings()
         {
         bool isSettingFound = false;
         foreach (TypeCondition nxtCondition in this.conditionList.Items.ToList())
            {
            MathInfo key = nxtCondition.Key;
            if (nxtCondition.TypeInstanceList.Count() > 0)
               {
               // The check looks inside the keys, not the values, so a key nested inside a
               // compound setting key also counts as set.
               if (this.settings.Keys.Where(settingKey => settingKey.Contains(key)).Count() == 0)
                  {
                  MathInfo settingExpr = null;
                  if(nxtCondition.TypeInstanceList.Count() == 1)
                     {
                     settingExpr = nxtCondition.TypeInstanceList.First();
                     }
                  else
                     {
                     settingExpr = new MathInfo(NamesCode.List, nxtCondition.TypeInstanceList, null, Predefined.TypeType, typeComparer);

                     }
                  this.settings.Add(key, settingExpr);
                  conditionList.Remove(key);
                  isSettingFound = true;
                  }
               }
            }
         return isSettingFound;
         }


      /// <summary>
      /// Collects the type variables in setting values that have no condition and sets each one not
      /// already set to Object. Returns true when any such variable was found, even if all were
      /// already set, and that makes Build run MakeSubstitutions.
      /// </summary>
      private bool SetLeftoverVariablesToObject()
         {
         HashSet<MathInfo> set = new HashSet<MathInfo>();

         foreach (MathInfo nxtSetting in this.settings.Values)
            {
            foreach (MathInfo typeVariable in nxtSetting.GetTypeVariables())
               {
               if (this.conditionList.Get(typeVariable) == null)
                  {
                  set.Add(typeVariable);
                  }
               }
            }

         foreach (MathInfo variable in set)
            {
            if (!settings.ContainsKey(variable))
               {
               settings.Add(variable, Predefined.TypeObject);
               }
            }
         return set.Count > 0;
         }


      private IEnumerable<MathInfo> GetLocationExpr(MathInfo expr)
         {
         if (expr.NameID == NamesCore.TypeLocation && expr.ParameterCount == 2)
            {
            yield return expr;
            }
         foreach (MathInfo param in expr)
            {
            foreach (MathInfo typeExpr in GetLocationExpr(param))
               {
               yield return typeExpr;
               }
            }
         }


      /// <summary>
      /// Lazily yields one Equal(variable, value) expression per setting, read from the live
      /// dictionary, with List renamed to TypeList inside the value.
      /// </summary>
      internal IEnumerable<MathInfo> EqualitySettingList(ITypeComparer typeComparer)
         {
         foreach(KeyValuePair<MathInfo, MathInfo> kvp in settings)
            {
            yield return new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(kvp.Key, ConvertListsToTypeLists(kvp.Value), null, null, null), null, Predefined.TypeBool, typeComparer);
            }
         }


      private MathInfo ConvertListsToTypeLists(MathInfo valueExpr)
         {
         // Falls back to the unchanged value when Rename returns null.
         return valueExpr.Rename(NamesCode.List, NamesTest.TypeList) ?? valueExpr;
         }


      internal MathInfo ToSymInstanceList(ITypeComparer typeComparer) //  builds the list of substitutions required to check if the instances are satisfied
         {                                                            // each instance must be matched by the set of substitutions entered as default information.                                                              
         // Returns null when there are no conditions, which holds once Build has passed its third
         // stage, since the list is cleared there. A single condition is unwrapped instead of
         // being left inside a PlainList.
         MathInfo parameterExpr =  new MathInfo(NamesCore.PlainList, this.conditionList.Items.Select(p=>p.ToSym(typeComparer)), null, Predefined.TypeVoid, typeComparer);
         if (parameterExpr.ParameterCount > 0)
            {
            if(parameterExpr.ParameterCount == 1)
               {
               parameterExpr = parameterExpr.Parameter(1);
               }


            MathInfo defaultKeyExpr = MathCommon.NewNameExpr("Instances:", typeComparer);
            return new MathInfo(NamesCore.Tree, MathCommon.GetParameters(defaultKeyExpr, parameterExpr, null, null, null), null, Predefined.TypeObject, typeComparer);
            }
         return null;
         }
      }
   }
