/*
 * At construction, finds objects with a DeprecatedRename property whose single parameter names an
 * existing object that has the same parameter count, and records each old-to-new name pair.
 * Validate first flags type lists whose function clauses use any of the old names. It then groups
 * the expressions that use each old name by owner. For editable file owners and the root owner,
 * renamed expressions are queued in buildData.DeprecatedResults and a message is yielded. For
 * non-editable file owners, uses are only counted and listed. Owners of any other kind are
 * skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using static Pelvetro.Engine.MathCommon;

namespace Pelvetro.DataController
{
   class DeprecatedRenameValidator : DeprecatedObjectValidatorBase
   {
      private static readonly string validatorName = "Deprecated Rename Object Validator";
      private readonly SymBuildData buildData;
      private readonly List<DeprecatedRenameObject> deprecatedObjects = new List<DeprecatedRenameObject>();

      public DeprecatedRenameValidator(SymBuildData buildData, IDataProvider dataProvider) : base(dataProvider)
      {
         this.buildData = buildData;
         BuildDeprecatedObjectList();
      }

      private void BuildDeprecatedObjectList()
      {
         //look for the void rename system function
         foreach (PelvetroObjectTypeList nxtTypeList in buildData.ObjectList)
         {
            foreach (IObjectDefinition nxtItem in nxtTypeList.Items)
            {
               foreach (ObjectProperty nextProp in nxtItem.GetProperties())
               {
                  //Does not consider the Rename property
                  if (IsValidRename(nextProp.Expression, nxtItem.TypeDefinition.ParameterCount))
                  {
                     //get the new name.
                     int newName = nextProp.Expression.Parameter(1).NameID;

                     //see if it's on the deprecated list
                     var existing = deprecatedObjects.FirstOrDefault(item => item.NameID == nxtItem.NameID);
                     // Only the first rename found for a name is kept, and a rename to the
                     // object's own name is ignored.
                     if (existing == null && nxtItem.NameID != newName)
                     {
                        //create deprecated object and add it to the list
                        var nxtDeprecate = new DeprecatedRenameObject(nxtItem.NameID, newName);
                        deprecatedObjects.Add(nxtDeprecate);
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Returns false for an empty-box target, for a target with no definition list, and for a
      /// target whose definitions have a different parameter count from the deprecated object. For
      /// example, renaming a 2-parameter object to a name defined only with 1 parameter fails.
      /// </summary>
      private bool IsValidRename(MathOnlyObj deprecateExpr, int paramCount)
      {
         if (deprecateExpr.NameID == NamesProperties.DeprecatedRename && deprecateExpr.ParameterCount == 1)
         {
            MathOnlyObj renameExpr = deprecateExpr.Parameter(1);
            if (renameExpr.NameID == NamesCore.EmptyBox)
               return false;

            bool hasObjectWithParamCount = false;
            var typeList = dataProvider.TypeComparer.GetObjectDefinitionList(renameExpr.NameID);
            if (typeList != null)
            {
               foreach (var nxtItem in typeList.Items)
               {
                  if (nxtItem.TypeDefinition.ParameterCount == paramCount)
                  {
                     hasObjectWithParamCount = true;
                  }
               }

               return hasObjectWithParamCount;
            }
         }
         return false;
      }

      public override IEnumerable<IErrorMessage> Validate()
      {
         // This set is shared across every RenameExprList call in one Validate run and collects
         // the container IDs that received renames.
         var editableIdList = new HashSet<System.Guid>();

         //cleares the status and mathonly if found the clause has the name.
         UpdateClauseStatusForDeprecatedNames();

         // The timer is stopped only if the caller enumerates to the end.
         var timer = SymTimer.Start("Validate - deprecated rename");

         //This takes a bit of time
         foreach (DeprecatedRenameObject nxtDeprecated in deprecatedObjects)
         {
            Dictionary<System.Guid, List<ExprIndexerItem>>  exprDict = BuildExprDictionary(nxtDeprecated.NameID);

            //finalize check and rename expressions
            foreach (System.Guid nextOwnerId in exprDict.Keys)
            {
               //all of the expressions in the owner.
               List<ExprIndexerItem> nxtList = exprDict[nextOwnerId];

               //This should be the SymObject
               MemberContainer owner = dataProvider.Doc.ActiveLinkList.Get(nextOwnerId);

               if (owner.Member is FileNameMember fileOwner)
               {
                  if (fileOwner.IsEditable)
                  {
                     foreach (IErrorMessage nxtError in RenameExprList(editableIdList, nxtDeprecated, nxtList, owner))
                        yield return nxtError;
                     continue;
                  }
                  else
                  {
                     foreach (IErrorMessage nxtError in CountExprList(nxtDeprecated, nxtList, owner))
                        yield return nxtError;
                     continue;
                  }
               }
               else if (owner.Member is RootMember)
               {
                  foreach (IErrorMessage nxtError in RenameExprList(editableIdList, nxtDeprecated, nxtList, owner))
                     yield return nxtError;
               }
            }
         }
         timer.Stop();
      }

      /// <summary>
      /// Sets the Changed status to true for clauses when the clause contains a name that has been recently deprecated. If a built object exists it sets the Rate to null. 
      /// This function has do to with the fact that a built object may have a description that uses a deprecated name, then the name is renamed but the build objet
      /// remains the same because nothing has changed. When you setup the rename of the deprecated names it will update the descriptions.
      /// </summary>
      private void UpdateClauseStatusForDeprecatedNames()
      {
         // The set of old names that are being renamed.
         HashSet<int> nameIds = new HashSet<int>();
         foreach (var nxtDeprecated in deprecatedObjects)
         {
            nameIds.Add(nxtDeprecated.NameID);
         }

         if (nameIds.Count > 0)
         {
            //Reset all the clauses that contain a deprecated name so we validate the clause.
            foreach (IObjectTypeList nxtTypeList in dataProvider.ObjectList)
            {
               // foundClause is reset for each type list; the search covers only function
               // definitions and stops at the first clause that matches.
               bool foundClause = false;
               if (nxtTypeList is PelvetroObjectTypeList symTypeList)
               {
                  foreach (IObjectDefinition nxtDef in symTypeList.Items)
                  {
                     if (nxtDef.IsFunction)
                     {
                        if (nxtDef is PelvetroObjectDefinition symFunc)
                        {
                           foreach (SymObjectItem nxtItem in symFunc.SymItems)
                           {
                              foreach (SymClause nxtClause in nxtItem.Clauses)
                              {
                                 if (nxtClause.Clause.ContainsChangedName(nameIds))
                                 {
                                    foundClause = true;
                                    break;
                                 }
                              }
                              if (foundClause)
                                 break;
                           }
                        }
                     }
                     if (foundClause)
                        break;
                  }
                  if (foundClause)
                  {
                     // The data provider must also implement IContentEditor, or this cast throws.
                     var indDict = ((IContentEditor)dataProvider).IndexManager.ObjectIndex;
                     // The flag is set on the index's own definition list for the same name, not
                     // on symTypeList.
                     ObjectDefinitionTypeList typeList = (ObjectDefinitionTypeList)indDict.GetObjectDefinitionList(symTypeList.NameID);
                     typeList.Changed = true;
                     if(typeList.BuiltObject != null)
                     {
                        //reset rate too
                        typeList.BuiltObject.BuildTask = null;
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Renames on an object built from each matching expression and keeps the original expression
      /// as the go-to target. Each pair is queued as a FindItem in buildData.DeprecatedResults, and
      /// one message is yielded for the owner when any rename was made.
      /// </summary>
      private IEnumerable<IErrorMessage> RenameExprList(HashSet<System.Guid> editableIdList, DeprecatedRenameObject nxtRename, List<ExprIndexerItem> nxtList, MemberContainer owner)
      {
         var replaceCount = new Dictionary<System.Guid, int>();
         foreach (ExprIndexerItem nxtExpr in nxtList)
         {
            var testExpression = nxtExpr.MathOnly;
            // This cheap name check avoids building a new expression for expressions that cannot
            // match.
            if (testExpression.ContainsNameID(nxtRename.NameID))
            {
               var replaceExpression = new MathOnlyObj(testExpression);
               var count = RenameCount(nxtRename, replaceExpression);
               if (count > 0)
               {
                  // The counts are kept per container, but only their sum reaches the message.
                  var container = dataProvider.Doc.ActiveLinkList.Get(nxtExpr.ContainerId);
                  if (container != null)
                  {
                     if (!replaceCount.Keys.Contains(container.ID))
                        replaceCount.Add(container.ID, 0);
                     replaceCount[container.ID] += count;

                     editableIdList.Add(nxtExpr.ContainerId);
                  }

                  // The FindItem is recorded even when the container lookup returned null; that
                  // container then adds nothing to the count.
                  FindItem gotoExpr = new FindItem();
                  gotoExpr.Expression = new MathOnlyObj(testExpression);
                  gotoExpr.Expression.ClearHighlight();
                  gotoExpr.GoToExpr = testExpression;
                  gotoExpr.ReplaceExpression = replaceExpression;
                  gotoExpr.ContainerID = nxtExpr.ContainerId;
                  buildData.DeprecatedResults.Add(gotoExpr);
               }
            }
         }
         int expressionCount = replaceCount.Values.Sum();
         if (expressionCount > 0)
         {
            var objName = NameList.GetName(nxtRename.NameID);
            var nameSpace = NameList.GetNamespaceName(nxtRename.NameID);

            var msg = string.Format("The object {0} in namespace {1} is deprecated but {2} instances were found. Use Update deprecated in the Edit menu to update these expressions.", objName, nameSpace, expressionCount);
            var error = new ErrorMessage(validatorName, owner.Member.Name, msg);
            yield return error;
         }
      }

      /// <summary>
      /// Renames every node with the old name in place, regardless of parameter count, then
      /// recurses into property expressions and parameters; it returns the number of renames, so
      /// f(f(x)) gives 2 with both calls renamed.
      /// </summary>
      private int RenameCount(DeprecatedRenameObject deprecated, MathOnlyObj expr)
      {
         int count = 0;
         if (expr.NameID == deprecated.NameID)
         {
            expr.Rename(deprecated.NewNameID);
            count++;
         }

         foreach (var nextProp in expr.Properties.Items)
         {
            var propExpr = nextProp as ExprPropertyBase;
            if (propExpr != null)
               count += RenameCount(deprecated, propExpr.Expression);
         }
         foreach (var nextParam in expr)
         {
            count += RenameCount(deprecated, nextParam);
         }
         return count;
      }

      /// <summary>
      /// Counts uses without renaming anything, because the owner is not editable, and yields one
      /// message that ends with a line for each container.
      /// </summary>
      private IEnumerable<IErrorMessage> CountExprList(DeprecatedRenameObject nxtUnused, List<ExprIndexerItem> nxtList, MemberContainer owner)
      {
         var replaceCount = new Dictionary<System.Guid, int>();
         foreach (ExprIndexerItem nxtExpr in nxtList)
         {
            var testExpression = nxtExpr.MathOnly;
            var count = DeprecatedCount(nxtUnused.NameID, testExpression);
            if (count > 0)
            {
               var container = dataProvider.Doc.ActiveLinkList.Get(nxtExpr.ContainerId);
               if (container != null)
               {
                  if (!replaceCount.Keys.Contains(container.ID))
                     replaceCount.Add(container.ID, 0);
                  replaceCount[container.ID] += count;
               }
            }
         }
         int expressionCount = replaceCount.Values.Sum();
         if (expressionCount > 0)
         {
            var objName = NameList.GetName(nxtUnused.NameID);
            var nameSpace = NameList.GetNamespaceName(nxtUnused.NameID);
            var msg = string.Format("The object {0} in namespace {1} is deprecated but {2} instances were found.\n", objName, nameSpace, expressionCount);
            msg += string.Format("These objects were not renamed because {0} is not editable.", owner.Member.Name);
            foreach (KeyValuePair<System.Guid, int> keyValue in replaceCount)
            {
               //Now containers are owned by matching SymObject.
               MemberContainer container = dataProvider.Doc.ActiveLinkList.Get(keyValue.Key);
               // Each container line reads as a newline, three spaces, the owner name, a dash, the
               // container name and its count in parentheses.
               msg += string.Format("\n   {0} - {1}  ({2})", owner.Member.Name, container.Member.Name, keyValue.Value);
            }

            var error = new ErrorMessage(validatorName, msg);
            yield return error;
         }
      }
   }
}
