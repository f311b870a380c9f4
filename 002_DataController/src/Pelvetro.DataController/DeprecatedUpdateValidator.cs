/*
 * Finds uses of objects that carry a DeprecatedUpdate property with one parameter. For each use,
 * it works out the rewritten form by running that property's function on a new MathOnlyObj built
 * from the expression, stores the result in buildData.DeprecatedResults, and reports a count for
 * each deprecated object. The constructor first collects the deprecated objects from
 * buildData.ObjectList, then collects the clauses of each update function so those expressions are
 * skipped. Validate groups indexed expressions by owner through the base class and filters the
 * owners. It then passes each group to UpdateExprList, which calls the recursive UpdateDeprecated
 * and flags changed object modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
{
    internal class DeprecatedUpdateValidator : DeprecatedObjectValidatorBase
    {
        private static readonly string validatorName = "Deprecated Object Update Validator";

        /// <summary>
        /// Holds one entry for each distinct name ID and parameter count. It is filled before any
        /// exclusions are added to its entries.
        /// </summary>
        private readonly List<DeprecatedUpdateObject> deprecatedObjects = new List<DeprecatedUpdateObject>();
        private readonly SymBuildData buildData;

        public DeprecatedUpdateValidator(SymBuildData buildData, IDataProvider dataProvider) : base(dataProvider)
        {
            this.buildData = buildData;

            // Must run before BuildExcludedExpressionList, which iterates deprecatedObjects; in
            // the other order no exclusions would be collected.
            BuildDeprecatedObjectList();

            BuildExcludedExpressionList();

        }

        private void BuildExcludedExpressionList()
        {
            foreach (DeprecatedUpdateObject nxtObj in deprecatedObjects)
            {
                MathOnlyObj func = nxtObj.Function;

                // Exclusions are gathered only when the data provider is an IContentEditor;
                // otherwise every deprecated object keeps an empty exclusion list.
                if (dataProvider is IContentEditor editor)
                {
                    foreach (ObjectDefinitionTypeList objDef in editor.IndexManager.ObjectIndex)
                    {
                        // Matches index entries named like the update function, not the deprecated
                        // object, so the clauses that define the replacement function are kept out
                        // of rewriting.
                        if (objDef.NameID == nxtObj.Function.NameID)
                        {
                            foreach (IObjectDefinition nxtObjDef in objDef.Items)
                            {
                                if (nxtObjDef is MathObjectDefinition mathObjDef)
                                {
                                    foreach (ModuleItemContainer nxtModuleItem in mathObjDef.ModuleItems)
                                    {
                                        if (nxtModuleItem.Item.Function != null)
                                        {
                                            foreach (ObjectClause clause in nxtModuleItem.Item.Function.GetClauses())
                                            {
                                                nxtObj.ExcludedExpressions.Add(clause.Clause);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }

        private void BuildDeprecatedObjectList()
        {
            foreach (PelvetroObjectTypeList nxt in buildData.ObjectList)
            {
                foreach (IObjectDefinition nextItem in nxt.Items)
                {
                    foreach (ObjectProperty nextProperty in nextItem.GetProperties())
                    {
                        // Only a DeprecatedUpdate property with exactly one parameter counts; a
                        // property with any other parameter count is ignored.
                        if (nextProperty.Expression.NameID == NamesProperties.DeprecatedUpdate && nextProperty.Expression.ParameterCount == 1)
                        {
                            // Parameter(1) is the property's single argument, the function that
                            // produces the replacement expression.
                            MathOnlyObj func = nextProperty.Expression.Parameter(1);
                            // A definition that repeats a name ID and parameter count already
                            // listed is skipped, so the first function found for that pair is the
                            // one used.
                            if (deprecatedObjects.FirstOrDefault(item => item.NameID == nextItem.NameID && item.ParameterCount == nextItem.TypeDefinition.ParameterCount) == null)
                            {
                                DeprecatedUpdateObject item = new DeprecatedUpdateObject(nextItem.NameID, nextItem.TypeDefinition.ParameterCount, func);
                                deprecatedObjects.Add(item);
                            }
                        }
                    }
                }
            }
        }

        public override IEnumerable<IErrorMessage> Validate()
        {
            // Validate is an iterator, so the timer starts at the first MoveNext and Stop runs
            // only once the caller has enumerated to the end.
            NamedTimer timer = Pelvetro.Engine.SymTimer.Start("DeprecatedUpdate");

            HashSet<Guid> editedIdList = new HashSet<Guid>();

            foreach (DeprecatedUpdateObject nxtDeprecated in deprecatedObjects)
            {
                // Expressions are grouped by the ID of their owning member, which is resolved
                // through ActiveLinkList below.
                Dictionary<Guid, List<ExprIndexerItem>> exprDict = BuildExprDictionary(nxtDeprecated.NameID);

                // Exclusions are removed before the group is processed, so a clause of the update
                // function is neither rewritten nor counted.
                RemoveExcludedExpressions(exprDict, nxtDeprecated);

                foreach (Guid key in exprDict.Keys)
                {
                    List<ExprIndexerItem> exprList = exprDict[key];
                    MemberContainer owner = dataProvider.Doc.ActiveLinkList.Get(key);

                    if (owner.Member is FileNameMember mem)
                    {
                        // Owners that are file-name members are processed only when editable,
                        // RootMember owners always, and any other kind of owner is skipped.
                        if (mem.IsEditable)
                        {
                            foreach (IErrorMessage error in this.UpdateExprList(editedIdList, nxtDeprecated, exprList, owner))
                            {
                                yield return error;
                            }
                        }
                    }
                    else if (owner.Member is RootMember)
                    {
                        foreach (IErrorMessage error in this.UpdateExprList(editedIdList, nxtDeprecated, exprList, owner))
                        {
                            yield return error;
                        }
                    }

                }

            }

            timer.Stop();
        }

        /// <summary>
        /// For each excluded expression, removes at most one item from each list: the first whose
        /// MathOnly compares equal under ==. A list holding that expression twice keeps the second
        /// copy.
        /// </summary>
        private void RemoveExcludedExpressions(Dictionary<Guid, List<ExprIndexerItem>> exprDict, DeprecatedUpdateObject deprecated)
        {
            foreach (MathOnlyObj nxtExpr in deprecated.ExcludedExpressions)
            {
                foreach (List<ExprIndexerItem> exprList in exprDict.Values)
                {
                    ExprIndexerItem indexer = exprList.FirstOrDefault(item => item.MathOnly == nxtExpr);
                    if (indexer != null)
                    {
                        exprList.Remove(indexer);
                    }
                }
            }
        }

        private IEnumerable<IErrorMessage> UpdateExprList(HashSet<Guid> editedIdList, DeprecatedUpdateObject deprecatedObj, List<ExprIndexerItem> exprList, MemberContainer owner)
        {
            // Counts changes for each resolved container ID; their sum becomes the number in the
            // message.
            Dictionary<Guid, int> changeCountDictionary = new Dictionary<Guid, int>();

            foreach (ExprIndexerItem nxtIndexer in exprList)
            {
                MathOnlyObj expr = nxtIndexer.MathOnly;
                // UpdateDeprecated runs on this new object rather than on expr, so the indexed
                // expression is passed on as GoToExpr while undoCloneExpr carries the rewritten
                // form.
                MathOnlyObj undoCloneExpr = new MathOnlyObj(expr);
                int changeCount = UpdateDeprecated(deprecatedObj, undoCloneExpr);
                if (changeCount > 0)
                {
                    MemberContainer nxtOwner = this.dataProvider.Doc.ActiveLinkList.Get(nxtIndexer.ContainerId);

                    // When the container can't be resolved, the change is still recorded as a find
                    // result below but is neither counted nor flagged.
                    if (nxtOwner != null)
                    {
                        if (!changeCountDictionary.Keys.Contains(nxtOwner.ID))
                        {
                            changeCountDictionary.Add(nxtOwner.ID, 0);
                        }

                        // Flags the object definition list of any object module clause equal to
                        // expr as changed.
                        SetObjectModuleChanged(expr, nxtOwner);
                        changeCountDictionary[nxtOwner.ID] += changeCount;

                        editedIdList.Add(nxtIndexer.ContainerId);

                    }
                    // Expression is a further object built from expr with its highlighting
                    // cleared; GoToExpr is the indexed expression itself and ReplaceExpression
                    // holds the rewritten form.
                    FindItem findItem = new FindItem { Expression = new MathOnlyObj(expr), GoToExpr = expr, ReplaceExpression = undoCloneExpr, ContainerID = nxtIndexer.ContainerId };

                    findItem.Expression.ClearHighlight();
                    this.buildData.DeprecatedResults.Add(findItem);

                }
            }

            // Example: three rewrites in one container and two in another give an errorCount of 5,
            // reported in a single message for this group.
            int errorCount = changeCountDictionary.Values.Sum();

            if (errorCount > 0)
            {

                string nameString = MathCommon.NameList.GetName(deprecatedObj.NameID);
                string namespaceString = MathCommon.NameList.GetNamespaceName(deprecatedObj.NameID);
                string message = $"The object {nameString} in namespace {namespaceString} is deprecated but {errorCount} instances were found. Use Update deprecated in the Edit menu to update these expressions.";
                yield return new ErrorMessage(DeprecatedUpdateValidator.validatorName, message);
            }
        }

        /// <summary>
        /// Does nothing unless the container is an ObjectModule. For each clause equal to expr
        /// under ==, it marks the index's definition list for that clause's object name as Changed.
        /// The cast to IContentEditor throws InvalidCastException if the provider is not one.
        /// </summary>
        private void SetObjectModuleChanged(MathOnlyObj expr, MemberContainer container)
        {
            if (container.Member is ObjectModule module) //set module indexer to changed
            {
                foreach (ObjectModuleNamespace nextNamespace in module.Items)
                {
                    foreach (ObjectModuleItem clause in nextNamespace.ItemList)
                    {
                        if (clause.Item.Function != null)
                        {
                            foreach (ObjectClause nextClause in clause.Item.Function.GetClauses())
                            {
                                if (nextClause.Clause == expr)
                                {
                                    IContentEditor provider = (IContentEditor)dataProvider;
                                    int nameID = clause.Item.NameID;
                                    ObjectDefinitionTypeList objDefList = (ObjectDefinitionTypeList)provider.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID);
                                    objDefList.Changed = true;
                                }
                            }
                        }
                    }
                }
            }
        }


        private int UpdateDeprecated(DeprecatedUpdateObject deprecatedObj, MathOnlyObj expr)
        {
            int result = 0;

            // The expression is rewritten when its root name ID equals the deprecated object's
            // name ID; the stored parameter count is not checked here.
            if (MathCommon.RootNameID(expr.NameID) == deprecatedObj.NameID)
            {
                CommandFunctionInfo functionInfo = new CommandFunctionInfo(deprecatedObj.Function.NameID, dataProvider);

                // A null result leaves the expression unchanged and adds nothing to the count.
                MathInfo newExpr = functionInfo.ProcessExpression(expr, dataProvider);

                if (newExpr != null)
                {
                    MathOnlyObj newMathOnly = new MathOnlyObj(newExpr);

                    newMathOnly.FromDataNamespace(functionInfo.Comparer);
                    expr.ReplaceBy(newMathOnly, true);

                    // Each successful replacement adds one, and the counts from nested parameters
                    // are added below.
                    result++;
                }

            }

            // Recurses only into parameters whose subtree contains the deprecated root name.
            // Example: for f(old(a), g(old(b))) with f not deprecated, the root adds 0, the first
            // parameter adds 1 and the second adds 1 through its child, giving 2 if both rewrites
            // succeed.
            foreach (MathOnlyObj nxtParam in expr)
            {
                //if we find the expression we're looking for, replace it
                if (nxtParam.GetByRootName(deprecatedObj.NameID) != null)
                {
                    result += UpdateDeprecated(deprecatedObj, nxtParam);
                }
            }

            return result;

        }

    };
}
