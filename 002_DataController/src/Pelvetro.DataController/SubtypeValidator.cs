/*
 * Checks the clauses of the Sym.Subtypes function definitions and disables any that are malformed
 * or that would make subtype relationships circular. Validate walks each enabled clause and runs
 * the shape and parameter checks on it. It turns the clause off as it passes each error to the
 * caller. Clauses that pass feed a directed graph, and each cyclic strongly connected component of
 * that graph is broken by disabling clauses one at a time. Validate is an iterator, so the clause
 * changes and the final change notification to the data provider only happen once the result is
 * enumerated to the end.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.DataController
{
    internal class SubtypeValidator
    {
        private readonly static string validatorName = "Subtype Validator";
        private readonly IDataProvider dataProvider;
        public SubtypeValidator(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
        }
        /// <summary>
        /// The local disabled count goes up once per error, not once per clause, so a clause
        /// failing two parameter checks adds 2. The value is only compared with zero.
        /// </summary>
        public IEnumerable<IErrorMessage> Validate()
        {
            int disabledCount = 0;
            int subtypesNameId = NamesSym.Subtypes;
            List<ObjectClause> clauseList = new List<ObjectClause>();
            // A null list means no Sym.Subtypes definitions were found, so the clause checks are
            // skipped and the graph check runs on an empty list, disabling nothing.
            IObjectTypeList objTypeList = dataProvider.GetObjectDefinitionList(subtypesNameId);
            if (objTypeList != null)
            {
                foreach (IObjectDefinition nxtDef in objTypeList.Items)
                {
                    MathObjectDefinition objDef = (MathObjectDefinition)nxtDef;
                    foreach (ModuleItemContainer nxtItem in objDef.ModuleItems)
                    {
                        if (nxtItem.Item.Function != null)
                        {
                            IEnumerable<ObjectClause> clauses = nxtItem.Item.Function.GetClauses();
                            foreach (ObjectClause nxtClause in clauses)
                            {
                                // Already-disabled clauses are neither checked nor added to the
                                // graph, so they never count toward a cycle.
                                if (nxtClause.Enabled)
                                {
                                    MathOnlyObj clauseExpr = nxtClause.Clause;
                                    foreach (IErrorMessage err in ValidateSubtypeClause(clauseExpr, nxtDef))
                                    {
                                        // The clause is switched off before the error is handed
                                        // out, so even a caller that stops enumerating early
                                        // leaves it disabled.
                                        nxtClause.Enabled = false;
                                        disabledCount++;
                                        yield return err;
                                    }
                                    // Only clauses that passed every check reach the graph, which
                                    // keeps clauses whose two sides could not be read out of
                                    // MakeGraph.
                                    if (nxtClause.Enabled)
                                    {
                                        clauseList.Add(nxtClause);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            int disabledGraphCount = ValidateGraph(clauseList);
            if (disabledGraphCount > 0)
            {
                string message;
                if (disabledGraphCount == 1)
                {
                    message = "One clause in the Sym.Subtypes function has been disabled because subtype relationships can't be circular";
                }
                else
                {
                    message = $"{disabledGraphCount} clauses in the Sym.Subtypes function have been disabled because subtype relationships can't be circular";
                }
                // One summary warning covers all cycle-related disablings and is attached to the
                // first Sym.Subtypes definition, while the per-clause errors name their own
                // definition.
                yield return new ObjectValidationError(validatorName, message, objTypeList.Items.FirstOrDefault(), ErrorMessageLevel.Warning);
            }
            if ((disabledCount + disabledGraphCount) > 0)
            {
                NotifyObjectDefinitionChange cmd = new NotifyObjectDefinitionChange(subtypesNameId);
                this.dataProvider.ProcessCommand(cmd);
            }
        }
        /// <summary>
        /// Returns how many clauses were disabled to break cycles. For each cyclic component it
        /// collects the clauses with both normalized sides inside it, disables the first one, and
        /// checks the rest again as a smaller graph. For example, A&lt;:B and B&lt;:A form one
        /// component: A&lt;:B is disabled, the recursion on B&lt;:A alone finds no cycle, and the
        /// result is 1.
        /// </summary>
        private int ValidateGraph(List<ObjectClause> clauseList)
        {
            int disabledCount = 0;
            Dictionary<MathOnlyObj, SymVertex> graph = MakeGraph(clauseList);
            StronglyConnectedComponentFinder<MathOnlyObj> finder = new StronglyConnectedComponentFinder<MathOnlyObj>();
            finder.DetectCycle(graph.Values);
            foreach (StronglyConnectedComponent<MathOnlyObj> nxtComponent in finder.Cycles())
            {
                List<ObjectClause> intersection = new List<ObjectClause>();
                foreach (ObjectClause nxtClause in clauseList)
                {
                    // Sides are normalized the same way AddToGraph does, so they can be matched
                    // against the component's vertices.
                    MathOnlyObj normalizedExpr = new MathOnlyObj(nxtClause.Clause);
                    NormalizeVariables(normalizedExpr, new NormalizedVariables());
                    MathOnlyObj p1 = normalizedExpr.Parameter(1);
                    MathOnlyObj p2 = normalizedExpr.Parameter(2);
                    if (nxtComponent.Contains(p1) && nxtComponent.Contains(p2))
                    {
                        intersection.Add(nxtClause);
                    }
                }
                if (intersection.Count > 0)
                {
                    ObjectClause first = intersection[0];
                    first.Enabled = false;
                    intersection.Remove(first);
                    // Each level disables one clause and passes on a shorter list, so the
                    // recursion ends.
                    disabledCount += ValidateGraph(intersection);
                    disabledCount++;
                }
            }
            return disabledCount;
        }
        /// <summary>
        /// Vertices are keyed by each clause's normalized sides, so sides that the dictionary
        /// treats as equal keys share one vertex. Disabled clauses are skipped.
        /// </summary>
        private static Dictionary<MathOnlyObj, SymVertex> MakeGraph(List<ObjectClause> clauseList)
        {
            Dictionary<MathOnlyObj, SymVertex> graph = new Dictionary<MathOnlyObj, SymVertex>();
            foreach (ObjectClause nxtClause in clauseList)
            {
                if (nxtClause.Enabled)
                {
                    AddToGraph(ValidClauseExpression(nxtClause.Clause), graph);
                }
            }
            return graph;
        }
        /// <summary>
        /// Works on a copy so normalization leaves the stored clause unchanged. It then adds an
        /// edge from the first side's vertex to the second's, creating either vertex if it is
        /// missing.
        /// </summary>
        private static void AddToGraph(MathOnlyObj clauseExpr, Dictionary<MathOnlyObj, SymVertex> graph)
        {
            clauseExpr = new MathOnlyObj(clauseExpr);
            NormalizeVariables(clauseExpr, new NormalizedVariables());
            if ((clauseExpr.NameID == NamesCode.Assert) && (clauseExpr.ParameterCount == 2))
            {
                clauseExpr = clauseExpr.Parameter(2);
            }
            MathOnlyObj p1 = clauseExpr.Parameter(1);
            MathOnlyObj p2 = clauseExpr.Parameter(2);
            if (!graph.ContainsKey(p1))
            {
                graph.Add(p1, new SymVertex(p1));
            }
            if (!graph.ContainsKey(p2))
            {
                graph.Add(p2, new SymVertex(p2));
            }
            graph[p1].Dependencies.Add(graph[p2]);
        }
        /// <summary>
        /// Children are normalized before the node itself. Each parameterless name in the Variables
        /// namespace is replaced in place by what the shared NormalizedVariables returns for it.
        /// Callers pass a new instance per clause, so no mapping carries over between clauses.
        /// </summary>
        private static void NormalizeVariables(MathOnlyObj clauseExpr, NormalizedVariables variables)
        {
            foreach (MathOnlyObj p in clauseExpr)
            {
                NormalizeVariables(p, variables);
            }
            if ((clauseExpr.ParameterCount == 0) && (MathCommon.NameList.GetNamespaceName(clauseExpr.NameID) == "Variables"))
            {
                MathOnlyObj normalizedItem = variables.GetNormalizedVariable(clauseExpr);
                clauseExpr.ReplaceBy(normalizedItem);
            }
        }
        /// <summary>
        /// Yields one shape error and stops, or up to two errors for each side. The caller disables
        /// the clause on any of them.
        /// </summary>
        private IEnumerable<IErrorMessage> ValidateSubtypeClause(MathOnlyObj clauseExpr, IObjectDefinition objDef)
        {
            MathOnlyObj subtypeExpr = ValidClauseExpression(clauseExpr);
            if (subtypeExpr == null)
            {
                string errorMessage = $"Invalid clause in Sym.Subtypes function, all clauses in the Sym.Subtypes function must be " +
                    "subtype relationship objects with two parameters.";
                yield return new ObjectValidationError(validatorName, errorMessage, objDef, ErrorMessageLevel.Warning);
                yield break;
            }
            MathOnlyObj p1 = subtypeExpr.Parameter(1);
            MathOnlyObj p2 = subtypeExpr.Parameter(2);
            if (p1.IsSameAs(p2))
            {
                string errorMessage = $"Invalid clause in Sym.Subtypes function, both sides of the subtype expression are the same.";
                yield return new ObjectValidationError(validatorName, errorMessage, objDef, ErrorMessageLevel.Warning);
                yield break;
            }
            foreach (IErrorMessage nxtError in ValidateSubtypeParameter(p1, objDef))
            {
                yield return nxtError;
            }
            foreach (IErrorMessage nxtError in ValidateSubtypeParameter(p2, objDef))
            {
                yield return nxtError;
            }
        }
        /// <summary>
        /// Returns the expression itself when it is a Subtype with exactly two parameters,
        /// otherwise null. Both the clause check and MakeGraph use it.
        /// </summary>
        private static MathOnlyObj ValidClauseExpression(MathOnlyObj clauseExpr)
        {
            if (clauseExpr.NameID != NamesCore.Subtype)
            {
                return null;
            }
            if (clauseExpr.ParameterCount != 2)
            {
                return null;
            }
            return clauseExpr;
        }
        /// <summary>
        /// The two checks are independent, so a side that is outside the Types namespace and is
        /// also a map type yields two errors.
        /// </summary>
        private IEnumerable<IErrorMessage> ValidateSubtypeParameter(MathOnlyObj subtypeParam, IObjectDefinition objDef)
        {
            if (MathCommon.NameList.GetNamespaceName(subtypeParam.NameID) != "Types")
            {
                string errorMessage = $"Invalid clause in Sym.Subtypes function, the object definition of \"{subtypeParam.Name}\" must be in the " +
                    "Types namespace in order to be considered a valid type.";
                yield return new ObjectValidationError(validatorName, errorMessage, objDef, ErrorMessageLevel.Warning);
            }
            if (TypeFunctions.CalculateMapOrder(subtypeParam) > 0)
            {
                string errorMessage = $"Invalid clause in Sym.Subtypes function, map types (TypeA -> TypeB, for example) are not allowed in subtype expressions - " +
                    $"\"{subtypeParam}\"";
                yield return new ObjectValidationError(validatorName, errorMessage, objDef, ErrorMessageLevel.Warning);
            }
        }
    }
}
