/*
 * Infers bindings for type variables from the type information of a set of defined terms. The
 * constructor gathers conditions that list candidate instances and expands nested ones. Build then
 * turns the terms into left/right type pairs and repeatedly moves variables from pairs into the
 * settings map. It runs simple eliminations, then a loop that adds higher-order function types
 * until nothing changes or a limit is hit, then a search over partial solutions, and finally
 * passes that bind leftovers to Object and evaluate unions. The pairs, conditions, settings and
 * genericTypes collections are shared by these steps, and MakeSetting keeps them consistent by
 * substituting each new binding into existing settings and pairs. TypeInferenceConfig can stop
 * Build after any stage, and GetData, EqualitySettingList and ToSymInstanceList read the results
 * afterwards.
 */
using static Pelvetro.Engine.MathCommon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
	internal class TypeVariableSolutionV40
	{
		/// <summary>
		/// Because it is static, it is shared by every instance. After each Build loop it is raised
		/// to that run's OrderSubsitutionCount if larger, so it holds the highest count reached by
		/// any run in the process.
		/// </summary>
		static int maxOrderSubstitutionFound = 0;

		/// <summary>
		/// Counts the fresh type variables created by BuildHigherOrderExpression, so an expression
		/// of order 3 adds 3. Build resets it to zero before its refinement loop and stops looping
		/// once it reaches TypeInferencerLimits.MaxOrderSubstitution.
		/// </summary>
		public int OrderSubsitutionCount { get; private set; }
		/// <summary>
		/// Candidate variables for RefinePartialSolutions: type variables and TypeLocation terms
		/// reached through To nodes of the defined types, plus condition keys that are dot-G
		/// variables. TypeVariableSets partitions this set into groups.
		/// </summary>
		readonly HashSet<MathInfo> variableList = new HashSet<MathInfo>();
		/// <summary>
		/// Solved bindings from a variable to a type expression. Entries are added with
		/// Dictionary.Add, so each key is set once, and later substitutions keep rewriting the
		/// values.
		/// </summary>
		readonly Dictionary<MathInfo, MathInfo> settings = new Dictionary<MathInfo, MathInfo>();
		/// <summary>
		/// Candidate type instances per constrained variable. The constructor fills it,
		/// BuildResultTypePairs re-keys it, and the Build3 stage empties it.
		/// </summary>
		readonly TypeConditionList conditionList = new TypeConditionList();

		readonly ITypeComparer typeComparer;
		readonly TypeVariableProvider variableProvider;
		/// <summary>
		/// The same dictionary object as defined.GenericTypes, not a copy, so variables added by
		/// BuildResultTypePairs and BuildHigherOrderExpression also appear in the caller's
		/// DefinedTerms.
		/// </summary>
		readonly Dictionary<MathInfo, GenericType> genericTypes;
		/// <summary>
		/// Working set of left/right type pairs. It is only created inside BuildPairs, so Pairs and
		/// the pair passes need Build to have reached that point.
		/// </summary>
		TermPairs pairsList;
		/// <summary>
		/// Snapshot taken in BuildPairs after the result-type pairs are added but before explicit
		/// equalities are substituted and extra term pairs are built; GetData passes it on.
		/// </summary>
		internal TermPairs OriginalPairsList;
		/// <summary>
		/// Copy of the condition list taken at the same moment as OriginalPairsList, after
		/// BuildResultTypePairs has re-keyed the ResultType conditions.
		/// </summary>
		internal TypeConditionList OriginalConditionList;

		internal IEnumerable<TermPair> Pairs => pairsList.Pairs;
		internal TypeConditionList ConditionList => conditionList;
		internal TypeInferenceConfig Config { get; private set; }

		/// <summary>
		/// All conditions must be in the list before MergeConditions runs, because merging one
		/// condition looks up the conditions of the variables inside its instances.
		/// </summary>
		internal TypeVariableSolutionV40(DefinedTerms defined,
			TypeVariableProvider variableProvider, TypeInferenceConfig config, ITypeComparer typeComparer)
		{
			this.typeComparer = typeComparer;
			this.variableProvider = variableProvider;
			genericTypes = defined.GenericTypes;
			Config = config;
			conditionList.Add(GetConditions(defined));
			MergeConditions();
		}

		/// <summary>
		/// Skips terms whose Conditions is null and conditions with no type instances, so every
		/// condition kept has at least one instance to merge or choose from.
		/// </summary>
		IEnumerable<TypeCondition> GetConditions(DefinedTerms defined)
		{
			foreach (TermTypeInfo typeInfo in defined.Values)
			{
				if (typeInfo.Conditions != null)
				{
					foreach (TypeCondition tc in typeInfo.Conditions)
					{
						if (tc.TypeInstanceList.Count() > 0)
						{
							yield return tc;
						}
					}
				}
			}
		}

		/// <summary>
		/// Single pass in list order. A condition merged before the conditions it refers to
		/// receives their instances unexpanded.
		/// </summary>
		void MergeConditions()
		{
			foreach (TypeCondition tc in conditionList.Items)
			{
				MergeCondition(tc);
			}
		}

		/// <summary>
		/// Expands each instance term by the instances of the conditions on its own type variables.
		/// For each distinct variable with a condition, the original term gets one copy per
		/// instance of that condition via ReplaceMatching; a term with no such variable is kept as
		/// is. Example: instances {List(U), Int}, with U having {A, B}, give {List(A), List(B),
		/// Int}. Each variable is replaced in the original term separately, so Map(U, V) with V
		/// having {C} yields Map(A, V), Map(B, V) and Map(U, C).
		/// </summary>
		void MergeCondition(TypeCondition condition)
		{
			bool subtermMerged = false;
			HashSet<MathInfo> allTerms = new HashSet<MathInfo>();
			foreach (MathInfo term in condition.TypeInstanceList)
			{
				bool merged = false;
				foreach (MathInfo variable in TypeFunctions.GetTypeVariables(term).Distinct())
				{
					TypeCondition subtermCondition = conditionList.Get(variable);
					if (subtermCondition != null)
					{
						foreach (MathInfo subterm in subtermCondition.TypeInstanceList)
						{
							MathInfo newTerm = term.ReplaceMatching(variable, subterm);
							allTerms.Add(newTerm);
						}
						subtermMerged = true;
						merged = true;
					}
				}
				if (!merged)
				{
					allTerms.Add(term);
				}
			}
			if (subtermMerged)
			{
				// The condition is rewritten only when some variable was expanded. allTerms is a
				// set, so duplicate instances produced by different expansions collapse to one.
				condition.Update(allTerms);
			}
		}

		/// <summary>
		/// Returns the live settings and condition list, not copies. After a Build that reaches the
		/// Build3 stage, the condition list is already empty.
		/// </summary>
		internal TypeData GetData()
		{
			return new TypeData { OriginalPairsList = OriginalPairsList, TypeVariableSettings = settings, ConditionList = conditionList };
		}

		/// <summary>
		/// Runs the stages in a fixed order, and Config can stop it after any of them. It returns
		/// false whenever Config reports done at a checkpoint, leaving the state partly refined. It
		/// returns true only when every stage ran and the RefineResults stage is not yet done.
		/// </summary>
		internal bool Build(DefinedTerms defined)
		{
			NamedTimer timer = SymTimer.Start("BuildTermPairs");
			BuildPairs(defined.Values, defined.RequiredDefinedType, typeComparer);
			BuildVariableList(defined.Values);
			pairsList.RemoveUnneededTermPairs();
			timer.Stop();

			if (Config.Done(TypeInferenceProcessing.TermPairs))
			{
				return false;
			}

			timer = SymTimer.Start("Build1");
			// Each refinement in this block may remove pairs and move a variable into settings,
			// and later ones only see the pairs that earlier ones left. For example, a dot-U
			// variable settled by RefineOnlyOnceVariables no longer appears in the pairs that
			// RefineOnceOnEachSide scans.
			pairsList.SimplifyTermPairs(typeComparer);

			RefineMultipleExplicit();
			RefineOnlyOnceVariables();
			RefineOnceOnEachSide();
			RefineObjectOrder();
			RefineSingleInstanceGenericTypes();

			pairsList.RemoveUnneededTermPairs();
			pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer);
			timer.Stop();

			if (Config.Done(TypeInferenceProcessing.RefineOrder))
			{
				return false;
			}

			timer = SymTimer.Start("Build2");
			OrderSubsitutionCount = 0;
			bool addedOrderSubs;
			// Fixed-point loop: any sub-step that reports a change sets addedOrderSubs. The loop
			// repeats until a whole round changes nothing or OrderSubsitutionCount reaches the
			// limit. Config.Step between sub-steps spends the processing budget, and the Done
			// check after each one returns false at once.
			do
			{
				addedOrderSubs = false;
				NamedTimer timer2 = SymTimer.Start("Build2-a");
				bool refinedResults = RefineResultTypePairs();
				if (refinedResults)
				{
					pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer);
					addedOrderSubs = true;
				}
				timer2.Stop();

				NamedTimer timer3 = SymTimer.Start("Build2-b");
				if (BuildLeftOnlyEqualities())
				{
					addedOrderSubs = true;
				}
				timer3.Stop();

				Config.Step();
				if (Config.Done())
				{
					return false;
				}

				NamedTimer timer4 = SymTimer.Start("Build2-c");
				// These two setting refinements run twice per round, here and after
				// BuildTypeVariableEqualities, so settings created by that step are split in the
				// same round.
				if (RefineDotRInIntersectionAndUnionSettings())
				{
					addedOrderSubs = true;
				}
				if (RefineIntersectionAndUnionInSettings1())
				{
					addedOrderSubs = true;
				}
				timer4.Stop();

				Config.Step();
				if (Config.Done())
				{
					return false;
				}

				NamedTimer timer5 = SymTimer.Start("Build2-d");
				if (BuildTypeVariableEqualities())
				{
					addedOrderSubs = true;
				}
				timer5.Stop();

				Config.Step();
				if (Config.Done())
				{
					return false;
				}

				NamedTimer timer6 = SymTimer.Start("Build2-e");
				if (RefineDotRInIntersectionAndUnionSettings())
				{
					addedOrderSubs = true;
				}
				if (RefineIntersectionAndUnionInSettings1())
				{
					addedOrderSubs = true;
				}
				timer6.Stop();

				Config.Step();
				if (Config.Done())
				{
					return false;
				}

				NamedTimer timer7 = SymTimer.Start("Build2-f");
				if (SimplifySettings())
				{
					addedOrderSubs = true;
				}
				if (RefineIntersectionAndUnionInTermPairs())
				{
					addedOrderSubs = true;
				}
				timer7.Stop();

				Config.Step();
				if (Config.Done())
				{
					return false;
				}

			} while (addedOrderSubs && OrderSubsitutionCount < TypeInferencerLimits.MaxOrderSubstitution);

			// Record the largest count seen across runs.
			if (OrderSubsitutionCount > maxOrderSubstitutionFound)
				maxOrderSubstitutionFound = OrderSubsitutionCount;

			// After the loop, compound pairs are broken down once more, ResultType left sides are
			// resolved into settings or plain types, and settings are re-evaluated; their return
			// values are not needed here.
			pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer);
			RemoveResultTypeFromPairs();
			SimplifySettings();
			timer.Stop();

			if (Config.Done(TypeInferenceProcessing.RefineTermPairs))
			{
				return false;
			}

			timer = SymTimer.Start("Build3");
			// SetLeftoverVariablesToObject reports whether any unconstrained variable appeared in
			// a setting. MakeSubstitutions then pushes the new Object bindings into the values
			// that mention them.
			if (SetLeftoverVariablesToObject())
			{
				MakeSubstitutions();
			}
			RefinePartialSolutions();
			pairsList.RefineCompoundPairs(genericTypes, Config, typeComparer);
			BuildTypeVariableEqualities();
			if (AddGenericTypesToSettings())
			{
				MakeSubstitutions();
			}
			// From here on only settings carry information. Conditions and pairs are emptied, so
			// GetData and ToSymInstanceList see an empty condition list afterwards.
			conditionList.Clear();
			pairsList.Clear();
			timer.Stop();

			if (Config.Done(TypeInferenceProcessing.RefineTermPairs2))
			{
				return false;
			}

			timer = SymTimer.Start("Build4");
			// Runs again after the lists were cleared. conditionList.Get no longer finds
			// conditions, so variables that were excluded before because they had one can now be
			// set to Object.
			if (SetLeftoverVariablesToObject())
			{
				MakeSubstitutions();
			}
			// Unions still inside settings are resolved last, after the leftover variables are
			// bound.
			EvaluateUnionsInSettings();
			timer.Stop();

			if (Config.Done(TypeInferenceProcessing.RefineTermPairs3))
			{
				return false;
			}

			return !Config.Done(TypeInferenceProcessing.RefineResults);
		}

		/// <summary>
		/// Chooses bindings for groups of related variables by trying their instances. For each
		/// group from TypeVariableSets, it starts from a base partial solution over the current
		/// settings and pairs, tries each instance of the group, and keeps the candidates with the
		/// fewest inconsistencies. The kept solutions are merged per key, with several candidate
		/// values becoming a List. They are then applied much like MakeSetting, except that only
		/// type variables and TypeLocation keys are stored.
		/// </summary>
		void RefinePartialSolutions()
		{
			Dictionary<MathInfo, HashSet<MathInfo>> trySettings = new Dictionary<MathInfo, HashSet<MathInfo>>();
			Dictionary<TypeVariableSet, List<TypePartialSolution>> partialSols = new Dictionary<TypeVariableSet, List<TypePartialSolution>>();

			foreach (TypeVariableSet nxtSet in TypeVariableSets())
			{
				if (Config.Done()) break;
				int minInconsistencies = int.MaxValue;
				TypePartialSolution set1 = new TypePartialSolution(nxtSet, settings.Values, pairsList, typeComparer);

				foreach (MathInfo nxtTypeSetInstance in nxtSet.TypeSetInstances())
				{
					if (Config.Done()) break;
					TypePartialSolution set2 = new TypePartialSolution(set1, nxtTypeSetInstance);
					if (set2.Inconsistencies <= minInconsistencies)
					{
						if (!partialSols.ContainsKey(nxtSet))
						{
							partialSols.Add(nxtSet, new List<TypePartialSolution>());
						}
						if (set2.Inconsistencies < minInconsistencies)
						{
							minInconsistencies = set2.Inconsistencies;
							partialSols[nxtSet].Clear();
						}
						// Keeps every zero-inconsistency candidate but only the first one at a
						// nonzero minimum. Example with counts 3, 1, 1, 0, 0: the 3 is kept, the
						// first 1 clears it and is kept, the second 1 is skipped because the list
						// is non-empty, the first 0 clears and is kept, and the second 0 is added,
						// leaving two solutions.
						if (set2.Inconsistencies == 0 || partialSols[nxtSet].Count == 0)
						{
							partialSols[nxtSet].Add(set2);
						}
					}
				}
			}
			// Collects per key every distinct value proposed by a kept solution. A List value
			// contributes its elements and a null value contributes nothing, so a key can end with
			// an empty set.
			foreach (List<TypePartialSolution> add in partialSols.Values)
			{
				foreach (TypePartialSolution pSol in add)
				{
					foreach (MathInfo key in pSol.Solution.Keys)
					{
						if (!trySettings.ContainsKey(key))
						{
							trySettings.Add(key, new HashSet<MathInfo>());
						}
						MathInfo solutionExpr = pSol.Solution[key];
						if (solutionExpr != null)
						{
							if (solutionExpr.NameID == NamesCode.List)
							{
								foreach (MathInfo elem in solutionExpr)
								{
									trySettings[key].Add(elem);
								}
							}
							else
							{
								trySettings[key].Add(solutionExpr);
							}
						}
					}
				}
			}

			// Keys with larger Nodes values are applied first, with ties broken by registered
			// name, so the order of substitutions does not depend on dictionary order.
			foreach (MathInfo nxtKey in trySettings.Keys.OrderByDescending(key => key.Nodes).ThenBy(key => MathCommon.NameList.GetName(key.NameID)))
			{
				MathInfo nxtExpr = null;
				HashSet<MathInfo> possibleExprs = trySettings[nxtKey];
				// One candidate becomes the value itself and several become a List of them. An
				// empty set leaves nxtExpr null, so the key is skipped.
				if (possibleExprs.Count == 1)
				{
					nxtExpr = possibleExprs.First();
				}
				else if (possibleExprs.Count > 1)
				{
					nxtExpr = new MathInfo(NamesCode.List, possibleExprs, null, Predefined.TypeType, typeComparer);
				}
				if (nxtExpr != null)
				{
					MakeSettingSubstitutions(nxtKey, nxtExpr);
					// Only type variables and TypeLocation keys are recorded. For other keys the
					// value is still substituted into existing settings, but the pairs below are
					// rewritten only through settings already present.
					if (nxtKey.IsTypeVariable || nxtKey.NameID == NamesCore.TypeLocation)
					{
						settings.Add(nxtKey, nxtExpr);
					}
					foreach (TermPair nxtPair in pairsList.Pairs.Where(nxtPair => nxtPair.Contains(nxtKey)).ToList())
					{
						MakeSubstitutionsInTermPair(nxtPair);
					}
				}
			}
		}

		/// <summary>
		/// Adds the key's NameID to the KeyOrder of each of its parameters, recursively, and a leaf
		/// returns its own NameID. So f(a, g(b)) yields the sum of the NameIDs of f, a, g and b.
		/// </summary>
		int KeyOrder(MathInfo key)
		{
			int order = key.NameID;
			foreach (MathInfo param in key)
			{
				order += KeyOrder(param);
			}
			return order;
		}

		/// <summary>
		/// Repeatedly takes the first union found in any setting value, evaluates it, and replaces
		/// it in every setting; an evaluation of null becomes TypeObject. The search restarts from
		/// the beginning after each replacement because the values change, and the loop ends only
		/// when no setting contains a union.
		/// </summary>
		void EvaluateUnionsInSettings()
		{
			MathInfo unionExpr = settings.Values.Select(s => GetUnion(s)).Where(union => union != null).FirstOrDefault();
			while (unionExpr != null)
			{
				MathInfo eval = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(unionExpr, typeComparer) ?? Predefined.TypeObject;
				MakeSettingSubstitutions(unionExpr, eval);
				unionExpr = settings.Values.Select(s => GetUnion(s)).Where(union => union != null).FirstOrDefault();
			}
		}

		/// <summary>
		/// Pre-order search: the expression itself is tested before its parameters, left to right.
		/// Only TypeUnion nodes match, not intersections.
		/// </summary>
		MathInfo GetUnion(MathInfo typeExpr)
		{
			if (typeExpr.NameID == NamesCore.TypeUnion)
			{
				return typeExpr;
			}
			foreach (MathInfo param in typeExpr.Parameters)
			{
				MathInfo union = GetUnion(param);
				if (union != null)
				{
					return union;
				}
			}
			return null;
		}

		/// <summary>
		/// Lazily partitions variableList. Each set starts from any remaining variable and is built
		/// against the settings and pairs current at that moment. After the consumer has handled
		/// it, the seed and every variable of the set leave remainingVariables. Removing the seed
		/// explicitly guarantees progress even when the set does not list it, and a Config done
		/// check ends the sequence early.
		/// </summary>
		IEnumerable<TypeVariableSet> TypeVariableSets()
		{
			HashSet<MathInfo> remainingVariables = new HashSet<MathInfo>(variableList);
			MathInfo nxtRemainingVariable = remainingVariables.FirstOrDefault();
			while (nxtRemainingVariable != null)
			{
				if (Config.Done())
				{
					break;
				}
				TypeVariableSet nxtSet = new TypeVariableSet(nxtRemainingVariable, settings.Values, pairsList.Pairs, conditionList, typeComparer);
				nxtSet.UpdateVariableList(remainingVariables);
				yield return nxtSet;
				remainingVariables.Remove(nxtRemainingVariable);
				foreach (MathInfo variable in nxtSet.TypeVariableList)
				{
					remainingVariables.Remove(variable);
				}
				nxtRemainingVariable = remainingVariables.FirstOrDefault();
			}
		}

		/// <summary>
		/// For each setting, splits off union or intersection parts that involve
		/// ResultType-category variables. When the split yields variables and a new expression,
		/// each unset direct dot-R parameter of ProcessExpr that is missing from NewSettingExpr is
		/// bound to a higher-order type whose order comes from NewSettingExpr. Keys are copied with
		/// ToList because binding adds settings.
		/// </summary>
		bool RefineDotRInIntersectionAndUnionSettings()
		{
			HashSet<TypeCategory> categories = new HashSet<TypeCategory> { TypeCategory.ResultType };
			bool refined = false;
			foreach (MathInfo variable in settings.Keys.ToList())
			{
				if (Config.Done()) break;
				MathInfo expr = settings[variable];
				SplitUnionIntersection splitExpr = new SplitUnionIntersection(expr, categories, settings, typeComparer);
				if (splitExpr.ProcessExpr != null)
				{
					// Only direct leaf parameters of ProcessExpr that are unset type variables in
					// the listed categories are considered.
					HashSet<MathInfo> remainingVariables = GetRemainingTypeVariables(splitExpr.ProcessExpr, categories);
					if (splitExpr.TypeVariables.Count > 0 && splitExpr.NewSettingExpr != null)
					{
						foreach (MathInfo nxtVariable in remainingVariables)
						{
							if (!splitExpr.NewSettingExpr.Contains(nxtVariable) &&
								TypeVariableProvider.IsDotRVariable(nxtVariable) && RefineDotRVariable(nxtVariable, splitExpr.NewSettingExpr))
							{
								refined = true;
							}
						}
					}
				}
			}
			return refined;
		}

		/// <summary>
		/// Binds the dot-R variable only when the expression has a positive map order. An order of
		/// 0 leaves it untouched and reports no change.
		/// </summary>
		bool RefineDotRVariable(MathInfo dotRVariable, MathInfo remainingExpr)
		{
			int maxOrder = CalculateMapOrder(remainingExpr);
			if (maxOrder > 0)
			{
				MathInfo velocity = BuildHigherOrderExpression(maxOrder);
				MakeSetting(dotRVariable, velocity);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Splits settings on unions or intersections of plain type variables. If the split offers
		/// a new expression, each found variable absent from it has its old setting turned back
		/// into a pair (old value, variable) and gains the pair (new expression, variable). The
		/// current setting then has ProcessExpr replaced by the new expression. Without a new
		/// expression, the found variables are chained: with a, b and c found, a is set to b and b
		/// to c.
		/// </summary>
		bool RefineIntersectionAndUnionInSettings1()
		{
			HashSet<TypeCategory> categories = new HashSet<TypeCategory> { TypeCategory.TypeVariable, TypeCategory.UndefinedVariable };
			bool refined = false;
			foreach (MathInfo variable in settings.Keys.ToList())
			{
				if (Config.Done()) break;
				// An earlier iteration can remove a key from settings, so each key from the copied
				// list is checked again.
				if (!settings.ContainsKey(variable)) continue;
				MathInfo expr = settings[variable];
				SplitUnionIntersection splitExpr = new SplitUnionIntersection(expr, categories, settings, typeComparer);
				if (splitExpr.TypeVariables.Count > 0)
				{
					if (splitExpr.NewSettingExpr != null)
					{
						foreach (MathInfo nxtVariable in splitExpr.TypeVariables)
						{
							if (!splitExpr.NewSettingExpr.Contains(nxtVariable))
							{
								if (settings.ContainsKey(nxtVariable))
								{
									MathInfo priorConstraint = settings[nxtVariable];
									pairsList.AddPair(new TermPair(priorConstraint, nxtVariable, typeComparer));
									settings.Remove(nxtVariable);
								}
								pairsList.AddPair(new TermPair(splitExpr.NewSettingExpr, nxtVariable, typeComparer));
								// Computed from expr as read before the inner loop, so each
								// qualifying variable writes the same replacement.
								settings[variable] = expr.ReplaceMatching(splitExpr.ProcessExpr, splitExpr.NewSettingExpr);
								refined = true;
							}
						}
					}
					else
					{
						Queue<MathInfo> processTypeVariables = new Queue<MathInfo>(splitExpr.TypeVariables);
						// The queue cannot be empty here because TypeVariables.Count was checked
						// above.
						MathInfo v = processTypeVariables.Dequeue();
						while (processTypeVariables.Count > 0)
						{
							MathInfo nextV = processTypeVariables.Dequeue();
							MakeSetting(v, nextV);
							v = nextV;
						}
					}
				}
			}
			return refined;
		}

		/// <summary>
		/// For dot-U and dot-V variables, several explicit types paired on the same side are
		/// collapsed into one pair; the right side is handled before the left.
		/// </summary>
		void RefineMultipleExplicit()
		{
			foreach (KeyValuePair<MathInfo, GenericType> nxtPair in genericTypes)
			{
				if (TypeVariableProvider.IsDotUVariable(nxtPair.Value.UniqueType) || TypeVariableProvider.IsDotVVariable(nxtPair.Value.UniqueType))
				{
					RefineMultipleExplicitRight(nxtPair.Value);
					RefineMultipleExplicitLeft(nxtPair.Value);
				}
			}
		}

		/// <summary>
		/// Collects pairs with an explicit type on the left and this variable as the whole right
		/// side. With two or more, their left types are combined as a union and evaluated; the
		/// first pair gets the result and the others are removed. Example: (A, v) and (B, v) become
		/// one pair (evaluated Union(A, B), v). A null or TypeNull evaluation leaves all pairs
		/// unchanged.
		/// </summary>
		void RefineMultipleExplicitLeft(GenericType typeVariable)
		{
			List<TermPair> leftPairs = null;
			foreach (TermPair pair in pairsList.Pairs)
			{
				if (typeVariable.UniqueType.IsSameAs(pair.RHSType.UniqueType) && pair.LHSType.Category == TypeCategory.ExplicitType)
				{
					if (leftPairs == null)
					{
						leftPairs = new List<TermPair>();
					}
					leftPairs.Add(pair);
				}
			}
			if (leftPairs != null && leftPairs.Count > 1)
			{
				IEnumerable<MathInfo> leftTypes = leftPairs.Select(p => p.LHSType.UniqueType);
				MathInfo new_t = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(new MathInfo(NamesCore.TypeUnion, leftTypes, null, Predefined.TypeType, typeComparer), typeComparer);
				if (new_t != null && !new_t.IsSameAs(Predefined.TypeNull))
				{
					for (int i = 0; i < leftPairs.Count; i++)
					{
						TermPair leftPair = leftPairs[i];
						if (i == 0)
						{
							DefinedType dt = new DefinedType(new_t, typeComparer);
							dt.InitializeUniqueTypes();
							leftPair.ReplaceLHSType(dt);
						}
						else
						{
							pairsList.RemovePair(leftPair);
						}
					}
				}
			}
		}

		/// <summary>
		/// Mirror of the left version: explicit types on the right of pairs whose whole left side
		/// is the variable are combined as an intersection. Example: (v, A) and (v, B) become (v,
		/// evaluated Intersection(A, B)). A null or TypeNull result changes nothing.
		/// </summary>
		void RefineMultipleExplicitRight(GenericType typeVariable)
		{
			List<TermPair> rightPairs = null;
			foreach (TermPair pair in pairsList.Pairs)
			{
				if (typeVariable.UniqueType.IsSameAs(pair.LHSType.UniqueType) && pair.RHSType.Category == TypeCategory.ExplicitType)
				{
					if (rightPairs == null)
					{
						rightPairs = new List<TermPair>();
					}
					rightPairs.Add(pair);
				}
			}
			if (rightPairs != null && rightPairs.Count > 1)
			{
				IEnumerable<MathInfo> rightTypes = rightPairs.Select(p => p.RHSType.UniqueType);
				MathInfo new_t = TypeFunctions.EvaluateTypeIntersectionAndUnionOfLists(new MathInfo(NamesCore.TypeIntersection, rightTypes, null, Predefined.TypeType, typeComparer), typeComparer);
				if (new_t != null && !new_t.IsSameAs(Predefined.TypeNull))
				{
					for (int i = 0; i < rightPairs.Count; i++)
					{
						TermPair rightPair = rightPairs[i];
						if (i == 0)
						{
							DefinedType dt = new DefinedType(new_t, typeComparer);
							dt.InitializeUniqueTypes();
							rightPair.ReplaceRHSParameter(dt);
						}
						else
						{
							pairsList.RemovePair(rightPair);
						}
					}
				}
			}
		}

		/// <summary>
		/// A dot-U or dot-V variable that occurs in exactly one pair, as a whole side, is removed
		/// from the pairs and set to the other side of that pair. The left-side check runs first,
		/// and the right-side one is tried only if it fails. The setting is keyed by the
		/// genericTypes key.
		/// </summary>
		void RefineOnlyOnceVariables()
		{
			foreach (KeyValuePair<MathInfo, GenericType> nxtPair in genericTypes)
			{
				if (TypeVariableProvider.IsDotUVariable(nxtPair.Value.UniqueType) || TypeVariableProvider.IsDotVVariable(nxtPair.Value.UniqueType))
				{
					TermPair pair = CanRefineLeftOnlyOnce(nxtPair.Value);
					if (pair != null)
					{
						pairsList.RemovePair(pair);
						settings.Add(nxtPair.Key, pair.RHSType.UniqueType);
					}
					else
					{
						pair = CanRefineRightOnlyOnce(nxtPair.Value);
						if (pair != null)
						{
							pairsList.RemovePair(pair);
							settings.Add(nxtPair.Key, pair.LHSType.UniqueType);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the single pair whose right side is exactly the variable. It returns null if
		/// there is no such pair, if a second one exists, or if any other pair contains the
		/// variable inside either side.
		/// </summary>
		TermPair CanRefineRightOnlyOnce(GenericType typeVariable)
		{
			bool canSubstitute = true;
			TermPair substitutePair = null;
			foreach (TermPair pair in pairsList.Pairs)
			{
				if (pair.RHSType.UniqueType.IsSameAs(typeVariable.UniqueType))
				{
					if (substitutePair == null)
					{
						substitutePair = pair;
					}
					else
					{
						canSubstitute = false;
						break;
					}
				}
				else if (pair.LHSType.UniqueType.Contains(typeVariable.UniqueType) || pair.RHSType.UniqueType.Contains(typeVariable.UniqueType))
				{
					canSubstitute = false;
					break;
				}
			}
			if (!canSubstitute)
			{
				return null;
			}
			return substitutePair;
		}

		/// <summary>
		/// Same test as CanRefineRightOnlyOnce, with the variable on the left side.
		/// </summary>
		TermPair CanRefineLeftOnlyOnce(GenericType typeVariable)
		{
			bool canSubstitute = true;
			TermPair substitutePair = null;
			foreach (TermPair pair in pairsList.Pairs)
			{
				if (pair.LHSType.UniqueType.IsSameAs(typeVariable.UniqueType))
				{
					if (substitutePair == null)
					{
						substitutePair = pair;
					}
					else
					{
						canSubstitute = false;
						break;
					}
				}
				else if (pair.LHSType.UniqueType.Contains(typeVariable.UniqueType) || pair.RHSType.UniqueType.Contains(typeVariable.UniqueType))
				{
					canSubstitute = false;
					break;
				}
			}
			if (!canSubstitute)
			{
				return null;
			}
			return substitutePair;
		}

		/// <summary>
		/// Eliminates a variable that appears once as a whole left side (v, X), once as a whole
		/// right side (Y, v), and nowhere else. The (v, X) pair is removed, X is substituted for v
		/// in the remaining pairs, and v is set to Y. Example: pairs (v, A) and (B, v) leave the
		/// pair (B, A), with v bound to B.
		/// </summary>
		void RefineOnceOnEachSide()
		{
			foreach (KeyValuePair<MathInfo, GenericType> nxtTypeVariable in genericTypes)
			{
				if (CanRefineOnceOnEachSide(nxtTypeVariable.Value))
				{
					bool canSubstitute = true;
					TermPair rightSide = null;
					TermPair leftSide = null;
					foreach (TermPair pair in pairsList.Pairs)
					{
						// Because of the else-if order, a pair whose left side is the variable is
						// never also taken as the right-side pair.
						if (leftSide == null && pair.LHSType.UniqueType.IsSameAs(nxtTypeVariable.Key))
						{
							leftSide = pair;
						}
						else if (rightSide == null && pair.RHSType.UniqueType.IsSameAs(nxtTypeVariable.Key))
						{
							rightSide = pair;
						}
						else if (pair.LHSType.UniqueType.Contains(nxtTypeVariable.Key) || pair.RHSType.UniqueType.Contains(nxtTypeVariable.Key))
						{
							canSubstitute = false;
							break;
						}
					}
					if (canSubstitute && leftSide != null && rightSide != null)
					{
						pairsList.RemovePair(leftSide);
						pairsList.SubstituteIntoPairs(nxtTypeVariable.Key, leftSide.RHSType.UniqueType, typeComparer);
						MakeSettingSubstitutions(nxtTypeVariable.Key, rightSide.LHSType.UniqueType);
						settings.Add(nxtTypeVariable.Key, rightSide.LHSType.UniqueType);
					}
				}
			}
		}

		/// <summary>
		/// Every category other than ResultType and GenericType qualifies.
		/// </summary>
		bool CanRefineOnceOnEachSide(GenericType typeVariable)
		{
			if (typeVariable.Category == TypeCategory.ResultType || typeVariable.Category == TypeCategory.GenericType)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// TypeObjectOrder decides both lists. Its variables are set to Object in the pairs and
		/// settings before its invalid pairs are removed.
		/// </summary>
		void RefineObjectOrder()
		{
			TypeObjectOrder order = new TypeObjectOrder(pairsList.Pairs, typeComparer);
			foreach (MathInfo genericType in order.ObjectOrderVariables)
			{
				pairsList.SubstituteIntoPairs(genericType, Predefined.TypeObject, typeComparer);
				settings.Add(genericType, Predefined.TypeObject);
			}
			foreach (TermPair nxtPair in order.InvalidTermPairs)
			{
				pairsList.RemovePair(nxtPair);
			}
		}

		/// <summary>
		/// For each candidate variable that appears on no right side, a setting is built from the
		/// pairs where it is on the left. Unlike in BuildTypeVariableEqualities, those left pairs
		/// are kept and rewritten by MakeSetting instead. Pairs are read afresh for each variable,
		/// so earlier settings are already reflected.
		/// </summary>
		bool BuildLeftOnlyEqualities()
		{
			bool buildEqualities = false;
			Queue<MathInfo> processVariables = new Queue<MathInfo>(GetLeftOnlyVariableList());
			while (processVariables.Count > 0)
			{
				MathInfo nxtVariable = processVariables.Dequeue();
				TypePairs leftRightPairs = new TypePairs(nxtVariable, pairsList);
				if (leftRightPairs.RightPairs.Count == 0)
				{
					MathInfo processExpr = leftRightPairs.BuildLeftSetting(typeComparer);
					if (processExpr != null)
					{
						MakeSetting(nxtVariable, processExpr);
						buildEqualities = true;
					}
				}
			}
			return buildEqualities;
		}

		/// <summary>
		/// Yields every dot-U and dot-V variable, plus dot-R variables that have no condition and
		/// occur in no ResultType left side.
		/// </summary>
		IEnumerable<MathInfo> GetLeftOnlyVariableList()
		{
			foreach (GenericType genType in genericTypes.Values)
			{
				if (TypeVariableProvider.IsDotUVariable(genType.UniqueType))
				{ 
					yield return genType.UniqueType;
				}
				else if (TypeVariableProvider.IsDotVVariable(genType.UniqueType))
				{
					yield return genType.UniqueType;
				}
				else if (TypeVariableProvider.IsDotRVariable(genType.UniqueType) &&
							conditionList.Get(genType.UniqueType) == null && !IsInResultType(genType.UniqueType))
				{
					yield return genType.UniqueType;
				}
			}
		}

		/// <summary>
		/// True when some left side contains both the ResultType name and the variable anywhere,
		/// not necessarily the variable inside the ResultType node.
		/// </summary>
		bool IsInResultType(MathInfo uniqueType)
		{
			foreach (TermPair pair in pairsList.Pairs)
			{
				if (pair.LHSType.UniqueType.Contains(NamesCore.ResultType) && pair.LHSType.UniqueType.Contains(uniqueType))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Handles the unset TypeVariable-category generics, taken once at the start. A setting
		/// built from the right pairs is preferred, and those pairs are removed; otherwise a
		/// setting from the left pairs is used and the left pairs are removed. Each TypePairs is
		/// built when its variable is dequeued, so it sees substitutions made for earlier
		/// variables.
		/// </summary>
		bool BuildTypeVariableEqualities()
		{
			bool buildEqualities = false;
			Queue<MathInfo> processVariables = new Queue<MathInfo>(genericTypes.Values.Where(generic => !settings.ContainsKey(generic.UniqueType) && generic.Category == TypeCategory.TypeVariable).Select(generic => generic.UniqueType));
			while (processVariables.Count > 0)
			{
				MathInfo nxtTypeVariable = processVariables.Dequeue();
				TypePairs leftRightPairs = new TypePairs(nxtTypeVariable, pairsList);
				MathInfo processExpr = leftRightPairs.BuildRightSetting(typeComparer);
				if (processExpr != null)
				{
					MakeSetting(nxtTypeVariable, processExpr);
					foreach (TermPair pair in leftRightPairs.RightPairs)
					{
						pairsList.RemovePair(pair);
					}
					buildEqualities = true;
				}
				else
				{
					processExpr = leftRightPairs.BuildLeftSetting(typeComparer);
					if (processExpr != null)
					{
						NamedTimer timer1 = SymTimer.Start("BuildTypeVariableEqualities-MakeSetting");
						MakeSetting(nxtTypeVariable, processExpr);
						timer1.Stop();
						timer1 = SymTimer.Start("BuildTypeVariableEqualities-RemovePairs");
						foreach (TermPair pair in leftRightPairs.LeftPairs)
						{
							pairsList.RemovePair(pair);
						}
						timer1.Stop();
						buildEqualities = true;
					}
				}
			}
			return buildEqualities;
		}

		/// <summary>
		/// Computes the map order of a type expression, where unions and intersections take the
		/// maximum over their members. Example: if TypeFunctions.CalculateMapOrder gives 1 for A
		/// and 2 for B, then Union(A, Intersection(B, A)) gives 2.
		/// </summary>
		int CalculateMapOrder(MathInfo expression)
		{
			int maxOrder = 0;
			if (expression.NameID == NamesCore.TypeIntersection || expression.NameID == NamesCore.TypeUnion)
			{
				foreach (MathInfo param in expression)
				{
					int order = CalculateMapOrder(param);
					if (order > maxOrder)
					{
						maxOrder = order;
					}
				}
			}
			else
			{
				maxOrder = TypeFunctions.CalculateMapOrder(expression);
			}
			return maxOrder;
		}

		/// <summary>
		/// For each pair whose left side is ResultType(x) with x a type variable, x is bound to a
		/// fresh higher-order type. Its order is the largest map order among expressions paired
		/// directly with x. The pairs are snapshotted, so pairs changed by MakeSetting are not
		/// revisited.
		/// </summary>
		bool RefineResultTypePairs()
		{
			bool refined = false;
			Queue<TermPair> resultPairs = new Queue<TermPair>(pairsList.Pairs.Where(pair => pair.LHSType.UniqueType.NameID == NamesCore.ResultType));
			while (resultPairs.Count > 0)
			{
				TermPair pair = resultPairs.Dequeue();
				if (pair.LHSType.UniqueType.ParameterCount == 1)
				{
					MathInfo resultVariable = pair.LHSType.UniqueType.Parameter(1);
					if (resultVariable.IsTypeVariable)
					{
						int maxOrder = GetMaxOrderInTermPairs(resultVariable);
						if (maxOrder > 0)
						{
							MathInfo higherOrderExpr = BuildHigherOrderExpression(maxOrder);
							MakeSetting(resultVariable, higherOrderExpr);
							refined = true;
						}
					}
				}
			}
			return refined;
		}

		/// <summary>
		/// Builds a nested To chain from a fresh result-type variable. It wraps once per order
		/// level with a new type variable that is also registered in genericTypes. Example with
		/// order 2: r becomes To(t1, r), then To(t2, To(t1, r)), and OrderSubsitutionCount grows by
		/// 2.
		/// </summary>
		MathInfo BuildHigherOrderExpression(int order)
		{
			MathInfo typeCalculation = variableProvider.NextResultTypeVariable();
			for (int i = 0; i < order; i++)
			{
				MathInfo nxtVariable = variableProvider.NextTypeVariable();
				OrderSubsitutionCount++;
				GenericType nxtGeneric = new GenericType(TypeCategory.TypeVariable, nxtVariable, nxtVariable, typeComparer);
				genericTypes.Add(nxtGeneric.UniqueType, nxtGeneric);
				typeCalculation = new MathInfo(NamesTypes.To, MathCommon.GetParameters(nxtVariable, typeCalculation, null, null, null), null, Predefined.TypeType, typeComparer);
			}
			return typeCalculation;
		}

		/// <summary>
		/// Looks only at pairs where the variable is a whole side and takes the map order of the
		/// other side; with no such pair the result is 0.
		/// </summary>
		int GetMaxOrderInTermPairs(MathInfo dotRVariable)
		{
			int maxOrder = 0;
			foreach (TermPair pair in pairsList.Pairs)
			{
				MathInfo lhsExpr = pair.LHSType.UniqueType;
				MathInfo rhsExpr = pair.RHSType.UniqueType;
				if (dotRVariable.IsSameAs(lhsExpr))
				{
					int order = TypeFunctions.CalculateMapOrder(rhsExpr);
					if (order > maxOrder)
					{
						maxOrder = order;
					}
				}
				else if (dotRVariable.IsSameAs(rhsExpr))
				{
					int order = TypeFunctions.CalculateMapOrder(lhsExpr);
					if (order > maxOrder)
					{
						maxOrder = order;
					}
				}
			}
			return maxOrder;
		}

		/// <summary>
		/// Known expressions take their recorded order. Any other compound adds 1 to the sum of its
		/// parameters, and a leaf is 0. Example: with a mapped to 2, f(a, g(b)) gives 2 + (0 + 1) +
		/// 1 = 4.
		/// </summary>
		int CalculateMapOrder(MathInfo typeExpr, Dictionary<MathInfo, int> typeVariableOrder)
		{
			if (typeVariableOrder.ContainsKey(typeExpr))
			{
				return typeVariableOrder[typeExpr];
			}
			if (typeExpr.ParameterCount > 0)
			{
				return typeExpr.Parameters.Sum(p => CalculateMapOrder(p, typeVariableOrder)) + 1;
			}
			return 0;
		}

		/// <summary>
		/// Creates pairsList, adds the result-type pairs, and snapshots both lists before any
		/// equality is applied. For each term, its equalities are recorded as settings and
		/// substituted into the pairs built so far, and then its extra term pairs are added.
		/// Equality keys must be distinct across terms, since settings.Add rejects duplicates.
		/// </summary>
		void BuildPairs(IEnumerable<TermTypeInfo> definedTerms, DefinedType requiredDefinedType, ITypeComparer typeComparer)
		{
			pairsList = new TermPairs(definedTerms, requiredDefinedType, typeComparer);
			BuildResultTypePairs(typeComparer);
			OriginalPairsList = new TermPairs(pairsList.Pairs);
			OriginalConditionList = new TypeConditionList(conditionList);
			foreach (TermTypeInfo typeInfo in definedTerms)
			{
				if (typeInfo.Equalities != null)
				{
					foreach (MathInfo variables in typeInfo.Equalities.Keys)
					{
						MathInfo expr = typeInfo.Equalities[variables];
						settings.Add(variables, expr);
						pairsList.SubstituteIntoPairs(variables, expr, typeComparer);
					}
				}
				if (typeInfo.TermPairs != null)
				{
					foreach (MathInfo nxtPair in typeInfo.TermPairs)
					{
						pairsList.BuildPair(nxtPair, typeComparer);
					}
				}
			}
		}

		/// <summary>
		/// Re-keys each ResultType(x) condition. A fresh GenericType-category variable gets the
		/// condition's instances, the old condition is removed, and the pair (ResultType(x), new
		/// variable) ties them together. The condition list is copied first because it changes
		/// inside the loop.
		/// </summary>
		void BuildResultTypePairs(ITypeComparer typeComparer)
		{
			foreach (TypeCondition tc in new List<TypeCondition>(ConditionList.Items))
			{
				MathInfo lhsExpr = tc.LhsExpr;
				if (lhsExpr.NameID == NamesCore.ResultType && lhsExpr.ParameterCount == 1)
				{
					GenericType newType = new GenericType(new MathInfo(MathCommon.NameList.RegisterName("U", "Variables"), Predefined.TypeType.NameID), TypeCategory.GenericType, variableProvider.NextGenericTypeVariable(), typeComparer);
					genericTypes.Add(newType.UniqueType, newType);
					TypeCondition newCondition = new TypeCondition(newType.UniqueType, tc.TypeInstanceList);
					ConditionList.Remove(tc.Key);
					ConditionList.Add(newCondition);
					lhsExpr = new MathInfo(NamesCore.ResultType, MathCommon.GetParameters(lhsExpr.Parameter(1), null, null, null, null), null, Predefined.TypeType, typeComparer);
					pairsList.AddPair(new TermPair(lhsExpr, newType.UniqueType, typeComparer));
				}
			}
		}

		/// <summary>
		/// Records the variables reachable from the defined types, plus the condition keys that are
		/// dot-G variables.
		/// </summary>
		void BuildVariableList(IEnumerable<TermTypeInfo> definedTerms)
		{
			foreach (TermTypeInfo typeInfo in definedTerms)
			{
				foreach (DefinedType nxtDefType in typeInfo.DefinedTypes.Types)
				{
					MathInfo nxtExpr = nxtDefType.UniqueType;
					AddDefinedType(nxtExpr);
				}
			}

			foreach (TypeCondition condition in conditionList.Items)
			{
				if (TypeVariableProvider.IsDotGVariable(condition.Key))
				{
					variableList.Add(condition.Key);
				}
			}
		}

		/// <summary>
		/// Descends only through To nodes: To(a, To(b, c)) adds a, b and c if each is a type
		/// variable or TypeLocation. Any other compound type adds nothing.
		/// </summary>
		void AddDefinedType(MathInfo typeExpr)
		{
			if (typeExpr.NameID == NamesTypes.To)
			{
				foreach (MathInfo param in typeExpr.Parameters)
				{
					AddDefinedType(param);
				}
			}
			else if (typeExpr.IsTypeVariable || typeExpr.NameID == NamesCore.TypeLocation)
			{
				variableList.Add(typeExpr);
			}
		}

		/// <summary>
		/// Breaks pairs whose sides are both compound (a map or type function paired with the same
		/// kind or with an explicit type) into component pairs and removes the original. The queue
		/// is a snapshot, so component pairs created here are not broken down in the same call.
		/// Each split spends one Config step.
		/// </summary>
		internal void RefineCompoundPairs()
		{
			Queue<TermPair> pairQueue = new Queue<TermPair>(pairsList.Pairs);
			while (pairQueue.Count > 0)
			{
				TermPair nxtPair = pairQueue.Dequeue();
				bool refine = ((nxtPair.RHSType.Category == TypeCategory.MapType && nxtPair.LHSType.Category == TypeCategory.MapType) ||
							   (nxtPair.RHSType.Category == TypeCategory.MapType && nxtPair.LHSType.Category == TypeCategory.ExplicitType) ||
							   (nxtPair.RHSType.Category == TypeCategory.ExplicitType && nxtPair.LHSType.Category == TypeCategory.MapType));
				bool refineF = ((nxtPair.RHSType.Category == TypeCategory.TypeFunction && nxtPair.LHSType.Category == TypeCategory.TypeFunction) ||
							   (nxtPair.RHSType.Category == TypeCategory.TypeFunction && nxtPair.LHSType.Category == TypeCategory.ExplicitType) ||
							   (nxtPair.RHSType.Category == TypeCategory.ExplicitType && nxtPair.LHSType.Category == TypeCategory.TypeFunction));
				if (refine || refineF)
				{
					BuildCompoundPairs(nxtPair, typeComparer);
					pairsList.RemovePair(nxtPair);
					Config.Step();
				}
				if (Config.Done())
				{
					break;
				}
			}
		}

		/// <summary>
		/// Turns each two-parameter Subtype(L, R) condition from the comparer into a new pair (L,
		/// R). Known generic types reuse their DefinedType, and otherwise new ones are created; on
		/// the right, a missing UniqueType falls back to OriginalType. Other conditions are
		/// ignored.
		/// </summary>
		void BuildCompoundPairs(TermPair pair, ITypeComparer typeComparer)
		{
			IEnumerable<MathInfo> typePairs = typeComparer.GetSubtypeConditions(pair.LHSType.UniqueType, pair.RHSType.UniqueType);
			foreach (MathInfo typePair in typePairs)
			{
				if (typePair.NameID == NamesCore.Subtype && typePair.ParameterCount == 2)
				{
					MathInfo lhsExpr = typePair.Parameter(1);
					MathInfo rhsExpr = typePair.Parameter(2);
					DefinedType left = genericTypes.ContainsKey(lhsExpr) ? genericTypes[lhsExpr].Defined : new DefinedType(lhsExpr);
					DefinedType right;
					if (genericTypes.ContainsKey(rhsExpr))
					{
						right = genericTypes[rhsExpr].Defined;
					}
					else
					{
						right = new DefinedType(rhsExpr, typeComparer);
						if (right.UniqueType == null)
						{
							right.UniqueType = right.OriginalType;
						}
					}
					TermPair newPair = new TermPair(left, right);
					pairsList.AddPair(newPair);
				}
			}
		}

		/// <returns>true if any type substitutions were performed.</returns>
		protected bool RefineSingleInstanceGenericTypes()
		{
			bool refined = false;
			foreach (TypeCondition condition in conditionList.Items.ToList())
			{
				// A non-ResultType condition with exactly one instance fixes its variable: the
				// condition is dropped and the variable is bound to that instance. The list is
				// copied because removing conditions changes it.
				if (condition.TypeInstanceList.Count() == 1 && condition.LhsExpr.NameID != NamesCore.ResultType)
				{
					MathInfo typeInstance = condition.TypeInstanceList.Single();
					conditionList.Remove(condition.Key);
					MakeSetting(condition.Key, typeInstance);
					refined = true;
				}
			}
			return refined;
		}

		/// <summary>
		/// Splits term pairs whose right side is an intersection, or whose left side is a union,
		/// into one term pair for each of its parameters.
		/// </summary>
		/// <returns>True if any split was performed.</returns>
		private bool RefineIntersectionAndUnionInTermPairs()
		{
			bool split = false;
			Queue<TermPair> processQueue = new Queue<TermPair>(pairsList.Pairs);
			while(processQueue.Count > 0)
			{
				TermPair pair = processQueue.Dequeue();
				MathInfo lhsExpr = pair.LHSType.UniqueType;
				MathInfo rhsExpr = pair.RHSType.UniqueType;
				// Example: (X, Intersection(A, B)) becomes (X, A) and (X, B), and (Union(A, B), Y)
				// becomes (A, Y) and (B, Y). The intersection test comes first, so a pair with
				// both is split only on its right side here. The new pairs are not queued in this
				// call.
				if (rhsExpr.NameID == NamesCore.TypeIntersection && rhsExpr.ParameterCount > 1)
				{
					pairsList.RemovePair(pair);
					foreach (MathInfo rhsParam in rhsExpr.Parameters)
					{
						DefinedType newType = new DefinedType(rhsParam, typeComparer);
						newType.InitializeUniqueTypes();
						TermPair newPair = new TermPair(pair.LHSType, newType);
						pairsList.AddPair(newPair);
					}
					split = true;
				}
				else if (lhsExpr.NameID == NamesCore.TypeUnion && lhsExpr.ParameterCount > 1)
				{
					pairsList.RemovePair(pair);
					foreach (MathInfo lhsParam in lhsExpr.Parameters)
					{
						DefinedType newType = new DefinedType(lhsParam, typeComparer);
						newType.InitializeUniqueTypes();
						TermPair newPair = new TermPair(newType, pair.RHSType);
						pairsList.AddPair(newPair);
					}
					split = true;
				}
			}
			return split;
		}

		/// <summary>
		/// Substitutes each setting whose key appears inside some setting value into all values,
		/// once, in key order.
		/// </summary>
		void MakeSubstitutions()
		{
			foreach (MathInfo setting in settings.Keys.ToList())
			{
				if (SettingsContains(setting))
				{
					MakeSettingSubstitutions(setting, settings[setting]);
				}
			}
		}

		bool SettingsContains(MathInfo typeExpr)
		{
			foreach (MathInfo setting in settings.Values)
			{
				if (setting.Contains(typeExpr))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// MakeTypeSubstitutions returns the very same object when nothing changed, so != finds the
		/// changed sides. The pair is taken out of pairsList while its sides are updated and added
		/// back afterwards.
		/// </summary>
		void MakeSubstitutionsInTermPair(TermPair pair)
		{
			MathInfo newLhs = MakeTypeSubstitutions(pair.LHSType.UniqueType);
			MathInfo newRhs = MakeTypeSubstitutions(pair.RHSType.UniqueType);
			if (newLhs != pair.LHSType.UniqueType || newRhs != pair.RHSType.UniqueType)
			{
				pairsList.RemovePair(pair);
				if (newLhs != pair.LHSType.UniqueType)
				{
					TermPairs.UpdatePairLHS(pair, newLhs, typeComparer);
				}
				if (newRhs != pair.RHSType.UniqueType)
				{
					TermPairs.UpdatePairRHS(pair, newRhs, typeComparer);
				}
				pairsList.AddPair(pair);
			}
		}

		/// <summary>
		/// Resolves chains: a key is replaced by its value, which is then substituted again, so
		/// with a bound to b and b bound to Int, a becomes Int. Otherwise the parameters are
		/// substituted, and the node is rebuilt and flattened only if one of them changed.
		/// </summary>
		MathInfo MakeTypeSubstitutions(MathInfo typeExpr)
		{
			if (settings.ContainsKey(typeExpr))
			{
				return MakeTypeSubstitutions(settings[typeExpr]);
			}
			if (typeExpr.ParameterCount > 0)
			{
				bool replace = false;
				List<MathInfo> newParamsTypes = new List<MathInfo>();
				foreach (MathInfo param in typeExpr)
				{
					MathInfo substitute = MakeTypeSubstitutions(param);
					if (substitute != param)
					{
						replace = true;
					}
					newParamsTypes.Add(substitute);
				}
				if (replace)
				{
					return typeExpr.ReplaceParameterAndType(newParamsTypes, typeExpr.ExpressionType, null).Flatten();
				}
			}
			return typeExpr;
		}

		/// <summary>
		/// Replaces each value by its evaluation and reports true when any evaluation is non-null.
		/// </summary>
		bool SimplifySettings()
		{
			bool simplified = false;
			foreach (MathInfo variable in settings.Keys.ToList())
			{
				MathInfo evaluate = EvaluateTypeSetting(settings[variable]);
				if (evaluate != null)
				{
					settings[variable] = evaluate;
					simplified = true;
				}
			}
			return simplified;
		}

		MathInfo EvaluateTypeSetting(MathInfo typeExpr)
		{
			MathInfo evaluateType = typeComparer.EvaluateType(typeExpr);
			// An intersection that evaluates to TypeNull counts as an error unless TypeNull is
			// itself one of its parameters. Example: Intersection(A, B) evaluating to TypeNull
			// becomes TypeError, while Intersection(TypeNull, A) stays TypeNull.
			if (typeExpr.NameID == NamesCore.TypeIntersection && Predefined.TypeNull.IsSameAs(evaluateType))
			{
				bool nullFound = false;
				foreach (MathInfo param in typeExpr.Parameters)
				{
					if (param.IsSameAs(Predefined.TypeNull))
					{
						nullFound = true;
					}
				}
				if (!nullFound)
				{
					evaluateType = Predefined.TypeError;
				}
			}
			return evaluateType;
		}

		/// <summary>
		/// Order matters: the binding is first substituted into the existing values, then recorded,
		/// and then every pair containing the variable is rewritten through all settings. The
		/// variable must not already be set, since Dictionary.Add rejects duplicate keys. The pairs
		/// are copied with ToList because rewriting removes and re-adds them.
		/// </summary>
		void MakeSetting(MathInfo variable, MathInfo settingExpr)
		{
			MakeSettingSubstitutions(variable, settingExpr);
			settings.Add(variable, settingExpr);
			foreach (TermPair nxtPair in pairsList.Pairs.Where(nxtPair => nxtPair.Contains(variable)).ToList())
			{
				MakeSubstitutionsInTermPair(nxtPair);
			}
		}

		/// <summary>
		/// Only direct parameters are checked, not nested ones. Each must be an unset leaf type
		/// variable whose category is in the given set.
		/// </summary>
		HashSet<MathInfo> GetRemainingTypeVariables(MathInfo expr, HashSet<TypeCategory> categories)
		{
			HashSet<MathInfo> variables = new HashSet<MathInfo>();
			foreach (MathInfo param in expr.Parameters)
			{
				if (!settings.ContainsKey(param) && param.ParameterCount == 0 && param.IsTypeVariable)
				{
					TypeCategory category = DefinedType.GetVariableCategory(param);
					if (categories.Contains(category))
					{
						variables.Add(param);
					}
				}
			}
			return variables;
		}

		/// <summary>
		/// Recursive function that returns the first type, searching the parameters before the expression itself,
		/// that is either a Union or Intersection type.
		/// </summary>
		/// <returns>the Union or Intersection type, or null if none is found.</returns>
		MathInfo GetTypeIntersectionUnionExpression(MathInfo expr)
		{
			foreach (MathInfo param in expr)
			{
				MathInfo unionExpr = GetTypeIntersectionUnionExpression(param);
				if (unionExpr != null)
				{
					return unionExpr;
				}
			}
			if (expr.NameID == NamesCore.TypeIntersection || expr.NameID == NamesCore.TypeUnion)
			{
				return expr;
			}
			return null;
		}

		/// <summary>
		/// Replaces the key inside every setting value and flattens the result. Values that then
		/// contain a TypeLocation have their known locations resolved. Pairs and the key's own
		/// entry are not touched.
		/// </summary>
		void MakeSettingSubstitutions(MathInfo key, MathInfo setting)
		{
			foreach (MathInfo nxtSettingVariable in settings.Keys.ToList())
			{
				MathInfo nxtSettingExpr = settings[nxtSettingVariable];
				if (nxtSettingExpr.Contains(key))
				{
					MathInfo newValueExpr = nxtSettingExpr.ReplaceMatching(key, setting).Flatten();
					if (newValueExpr.Contains(NamesCore.TypeLocation))
					{
						newValueExpr = SimplifyLocations(newValueExpr);
					}
					settings[nxtSettingVariable] = newValueExpr;
				}
			}
		}

		/// <summary>
		/// Replaces any type location expression with the associated location if it is defined.
		/// </summary>
		MathInfo SimplifyLocations(MathInfo typeExpr)
		{
			// A two-parameter TypeLocation is looked up in the location parsed from its second
			// parameter, and a List of points becomes a List of lookups. If a single lookup
			// returns null, the expression is returned unchanged and its parameters are not
			// searched.
			if (typeExpr.NameID == NamesCore.TypeLocation && typeExpr.ParameterCount == 2)
			{
				MathLocation typeLocation = MathLocation.CreateFromAtExpr(typeExpr.Parameter(2));
				MathInfo pointExpr = typeExpr.Parameter(1);
				MathInfo newTypeLocation;
				if (pointExpr.NameID == NamesCode.List)
				{
					List<MathInfo> newTypeLocations = new List<MathInfo>();
					foreach (MathInfo pointExprPart in pointExpr)
					{
						newTypeLocations.Add(typeLocation.Get(pointExprPart));
					}
					newTypeLocation = new MathInfo(NamesCode.List, newTypeLocations, null, Predefined.TypeType, typeComparer);
				}
				else
				{
					newTypeLocation = typeLocation.Get(typeExpr.Parameter(1));
				}
				if (newTypeLocation != null)
				{
					return newTypeLocation;
				}
			}
			else if (typeExpr.ParameterCount > 0)
			{
				bool changed = false;
				List<MathInfo> newParams = new List<MathInfo>();
				foreach (MathInfo param in typeExpr)
				{
					MathInfo newParam = SimplifyLocations(param);
					if (newParam != param)
					{
						changed = true;
					}
					newParams.Add(newParam);
				}
				if (changed)
				{
					// Rebuilt only when a parameter changed, keeping the same name and expression
					// type.
					return new MathInfo(typeExpr.NameID, newParams, null, typeExpr.ExpressionType, typeComparer);
				}
			}
			return typeExpr;
		}

		/// <summary>
		/// Evaluates the result type of x for each ResultType(x) left side. If the result is an
		/// unset type variable that is not dot-G, it is bound to the pair's right side and the pair
		/// is removed. Any other result replaces the left side, and a null evaluation leaves the
		/// pair as it is.
		/// </summary>
		bool RemoveResultTypeFromPairs()
		{
			bool removed = false;
			Queue<TermPair> pairQueue = new Queue<TermPair>(pairsList.Pairs);
			while (pairQueue.Count > 0)
			{
				TermPair pair = pairQueue.Dequeue();
				MathInfo lhsExpr = pair.LHSType.UniqueType;
				if (lhsExpr.NameID == NamesCore.ResultType && lhsExpr.ParameterCount == 1)
				{
					MathInfo typeParam = TypeFunctions.EvaluateResultType(lhsExpr.Parameter(1));
					if (typeParam != null)
					{
						if (!settings.ContainsKey(typeParam) && typeParam.IsTypeVariable && !TypeVariableProvider.IsDotGVariable(typeParam))
						{
							MathInfo rhsExpr = pair.RHSType.UniqueType;
							pairsList.RemovePair(pair);
							MakeSetting(typeParam, rhsExpr);
							removed = true;
						}
						else
						{
							TermPairs.UpdatePairLHS(pair, typeParam, typeComparer);
							removed = true;
						}
					}
				}
			}
			return removed;
		}

		/// <summary>
		/// Turns a remaining condition into a setting when no settings key contains its variable:
		/// one instance is used directly, and several become a List. The condition is then removed,
		/// so the list is copied first.
		/// </summary>
		bool AddGenericTypesToSettings()
		{
			bool added = false;
			foreach (TypeCondition condition in conditionList.Items.ToList())
			{
				MathInfo variable = condition.Key;
				if (condition.TypeInstanceList.Count() > 0 && settings.Keys.Count(settingKey => settingKey.Contains(variable)) == 0)
				{
					MathInfo typeExpr;
					if (condition.TypeInstanceList.Count() == 1)
					{
						typeExpr = condition.TypeInstanceList.First();
					}
					else
					{
						typeExpr = new MathInfo(NamesCode.List, condition.TypeInstanceList, null, Predefined.TypeType, typeComparer);
					}
					settings.Add(variable, typeExpr);
					conditionList.Remove(variable);
					added = true;
				}
			}
			return added;
		}

		/// <summary>
		/// Gathers the type variables in setting values that have no condition and binds any still
		/// unset to TypeObject. It reports true when any were found, even if all were already set.
		/// Example: a bound to To(b, c), with b constrained and c unset, gives c bound to
		/// TypeObject.
		/// </summary>
		bool SetLeftoverVariablesToObject()
		{
			HashSet<MathInfo> resultVariables = new HashSet<MathInfo>();
			foreach (MathInfo p in settings.Values)
			{
				foreach (MathInfo nxtVariable in TypeFunctions.GetTypeVariables(p))
				{
					if (conditionList.Get(nxtVariable) == null)
					{
						resultVariables.Add(nxtVariable);
					}
				}
			}
			foreach (MathInfo nxtVariable in resultVariables)
			{
				if (!settings.ContainsKey(nxtVariable))
				{
					settings.Add(nxtVariable, Predefined.TypeObject);
				}
			}
			return resultVariables.Count > 0;
		}

		/// <summary>
		/// Yields every two-parameter TypeLocation in pre-order, including ones nested inside
		/// another location.
		/// </summary>
		IEnumerable<MathInfo> GetLocationExpr(MathInfo expr)
		{
			if (expr.NameID == NamesCore.TypeLocation && expr.ParameterCount == 2)
			{
				yield return expr;
			}
			foreach (MathInfo param in expr)
			{
				foreach (MathInfo loc in GetLocationExpr(param))
				{
					yield return loc;
				}
			}
		}

		/// <summary>
		/// Lazily yields one Equal(key, value) expression per setting, reading settings at
		/// enumeration time. List nodes in the values are renamed to TypeList.
		/// </summary>
		internal IEnumerable<MathInfo> EqualitySettingList(ITypeComparer typeComparer)
		{
			foreach (KeyValuePair<MathInfo, MathInfo> setting in settings)
			{
				yield return new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(setting.Key, ConvertListsToTypeLists(setting.Value), null, null, null), null, Predefined.TypeBool, typeComparer);
			}
		}

		/// <summary>
		/// When Rename returns null, the value is used unchanged.
		/// </summary>
		MathInfo ConvertListsToTypeLists(MathInfo valueExpr)
		{
			return valueExpr.Rename(NamesCode.List, NamesTest.TypeList) ?? valueExpr;
		}

		/// <summary>
		/// Collects the symbolic form of every condition. A single item is unwrapped, a non-empty
		/// result is labelled as a Tree named "Instances:", and an empty list gives null.
		/// </summary>
		internal MathInfo ToSymInstanceList(ITypeComparer typeComparer)
		{
			MathInfo ListExpr = new MathInfo(NamesCore.PlainList, ConditionList.Items.Select(p => p.ToSym(typeComparer)), null, Predefined.TypeVoid, typeComparer);
			if (ListExpr.ParameterCount > 0)
			{
				if (ListExpr.ParameterCount == 1)
				{
					ListExpr = ListExpr.Parameter(1);
				}
				MathInfo nameExpr = MathCommon.NewNameExpr("Instances:", typeComparer);
				return new MathInfo(NamesCore.Tree, MathCommon.GetParameters(nameExpr, ListExpr, null, null, null), null, Predefined.TypeObject, typeComparer);
			}
			return null;
		}
	}
}
