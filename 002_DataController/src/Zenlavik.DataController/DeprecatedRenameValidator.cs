/*
 * Finds objects that carry a deprecated-rename property naming a replacement, and later reports or
 * rewrites every expression that still uses the old names. The constructor builds the rename list
 * once from buildData, keeping only replacements that have a definition with the same parameter
 * count. Validate is an iterator, so nothing runs until enumeration starts. It first flags
 * function definition lists whose clauses mention a deprecated name so they get rebuilt. It then
 * walks each deprecated name's expressions, grouped by owning container. Editable files and the
 * root get renamed replacements queued in buildData.DeprecatedResults, while non-editable files
 * get a count-only message; the timer stops only if enumeration runs to the end.
 */
using System;
using System.Collections.Generic;
using Zenlavik.Engine;
using Zenlavik.Engine.MathCommon;
using System.Linq;

namespace Zenlavik.DataController
{
   class DeprecatedRenameValidator : DeprecatedObjectValidatorBase
   {
      /// <summary>
      /// Serves both as the source of object definitions scanned at construction and as the sink
      /// for the FindItem replacements queued by RenameExprList.
      /// </summary>
      readonly PelvetroBuildData buildData;
      /// <summary>
      /// Holds at most one entry per deprecated NameID; the first qualifying rename property found
      /// for an item wins.
      /// </summary>
      readonly List<DeprecatedRenameObject> deprecatedObjects = new List<DeprecatedRenameObject>();
      static readonly string validatorName = "Deprecated Rename Object Validator";

      public DeprecatedRenameValidator(PelvetroBuildData buildData, IDataProvider dataProvider) : base(dataProvider)
      {
         this.buildData = buildData;
         // The list reflects buildData as it stands at construction; definitions added later are
         // not picked up.
         BuildDeprecatedObjectList();
      }

      private void BuildDeprecatedObjectList()
      {
         foreach (PelvetroObjectTypeList nxtList in buildData.ObjectList)
         {
            foreach (IObjectDefinition nxtItem in nxtList.Items)
            {
               foreach (ObjectProperty nxtProp in nxtItem.GetProperties())
               {
                  // The deprecated item's own parameter count is passed so that only a replacement
                  // with matching arity is accepted.
                  if (IsValidRename(nxtProp.Expression, nxtItem.TypeDefinition.ParameterCount))
                  {
                     int newNameID = nxtProp.Expression.Parameter(1).NameID;
                     // Linear search by old NameID, so any later rename property for an item that
                     // already has an entry is ignored.
                     DeprecatedRenameObject existingDeprecated = deprecatedObjects.FirstOrDefault(item => item.NameID == nxtItem.NameID);
                     // A rename onto the same NameID is dropped; otherwise RenameCount would count
                     // and "rename" every use on each run without changing anything.
                     if (existingDeprecated == null && nxtItem.NameID != newNameID)
                     {
                        DeprecatedRenameObject nextDeprecated = new DeprecatedRenameObject(nxtItem.NameID, newNameID);
                        deprecatedObjects.Add(nextDeprecated);
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Accepts only a DeprecatedRename expression with exactly one parameter that is not the
      /// empty box and names something with at least one definition whose ParameterCount equals
      /// paramCount. It returns false when the target name has no definition list.
      /// </summary>
      private bool IsValidRename(Engine.MathOnlyObj deprecateExpr, int paramCount)
      {
         if (deprecateExpr.NameID == NamesProperties.DeprecatedRename &&
             deprecateExpr.ParameterCount == 1)
         {
            Engine.MathOnlyObj renameParam = deprecateExpr.Parameter(1);
            if (renameParam.NameID == NamesCore.EmptyBox)
            {
               return false;
            }

            bool foundValidParamCount = false;
            var definitionList = dataProvider.TypeComparer.GetObjectDefinitionList(renameParam.NameID);

            if (definitionList != null)
            {
               // The loop does not break early; a single matching definition is enough to make the
               // result true.
               foreach (var nxtDefinition in definitionList.Items)
               {
                  if (nxtDefinition.TypeDefinition.ParameterCount == paramCount)
                  {
                     foundValidParamCount = true;
                  }
               }

               return foundValidParamCount;
            }
         }
         return false;
      }

      public override IEnumerable<IErrorMessage> Validate()
      {
         // Collects the container IDs that received renames, shared across every deprecated name
         // and owner in this enumeration.
         HashSet<Guid> editedIdList = new HashSet<Guid>();
         // Runs before any expression is scanned, so definitions calling a deprecated name are
         // marked for rebuild even if no message is produced.
         UpdateClauseStatusForDeprecatedNames();
         var timer = PelvetroTimer.Start("Validate - deprecated rename");

         foreach (var nxtDeprecated in deprecatedObjects)
         {
            // Keyed by the ID of the owning container; each value is the list of indexed
            // expressions under that owner that RenameExprList or CountExprList will scan.
            var exprDict = BuildExprDictionary(nxtDeprecated.NameID);

            foreach (Guid nxtObjectID in exprDict.Keys)
            {
               var nxtList = exprDict[nxtObjectID];
               var ownerContainer = dataProvider.Doc.ActiveLinkList.Get(nxtObjectID);

               // Owners that are neither file members nor the root are skipped without any
               // message.
               if (ownerContainer.Member is FileNameMember fileName)
               {
                  if (fileName.IsEditable)
                  {
                     //rename
                     foreach (IErrorMessage nxt in RenameExprList(editedIdList, nxtDeprecated, nxtList, ownerContainer))
                     {
                        yield return nxt;
                     }
                  }
                  else
                  {
                     //Count only
                     foreach (IErrorMessage nxt in CountExprList(nxtDeprecated, nxtList, ownerContainer))
                     {
                        yield return nxt;
                     }
                  }
               }
               else if (ownerContainer.Member is RootMember)
               {
                  //renames only - no count on file document settings
                  foreach (IErrorMessage nxt in RenameExprList(editedIdList, nxtDeprecated, nxtList, ownerContainer))
                  {
                     yield return nxt;
                  }
               }
            }
         }

         timer.Stop();
      }

      /// <summary>
      /// Gathers every deprecated NameID and, for each PelvetroObjectTypeList, looks for the first
      /// function clause that references one of them. The three nested breaks stop at that first
      /// hit. A hit marks the list's index entry as Changed and drops its BuiltObject's BuildTask.
      /// Lists of other types and non-function definitions are never inspected. With no deprecated
      /// names the walk is skipped.
      /// </summary>
      private void UpdateClauseStatusForDeprecatedNames()
      {
         HashSet<int> deprecatedNames = new HashSet<int>();

         foreach (DeprecatedRenameObject nxtDeprecated in deprecatedObjects)
         {
            deprecatedNames.Add(nxtDeprecated.NameID);
         }

         if (deprecatedNames.Count > 0)
         {
            foreach (IObjectTypeList nxtList in dataProvider.ObjectList)
            {
               // Reset for each type list so a hit in one list does not flag the next.
               bool hasCalledDeprected = false;

               PelvetroObjectTypeList objDefList = nxtList as PelvetroObjectTypeList;
               if (objDefList != null)
               {
                  foreach (IObjectDefinition objDef in objDefList.Items)
                  {
                     if (objDef.IsFunction)
                     {
                        PelvetroObjectDefinition pelvetroObjDef = objDef as PelvetroObjectDefinition;
                        if (pelvetroObjDef != null)
                        {
                           foreach (PelvetroObjectItem nxtItem in pelvetroObjDef.PelvetroItems)
                           {
                              foreach (PelvetroClause nxtClause in nxtItem.Clauses)
                              {
                                 if (nxtClause.Clause.ContainsChangedName(deprecatedNames))
                                 {
                                    hasCalledDeprected = true;
                                    break;
                                 }
                              }

                              if (hasCalledDeprected)
                              {
                                 break;
                              }
                           }
                        }
                     }

                     if (hasCalledDeprected)
                     {
                        break;
                     }
                  }

                  if (hasCalledDeprected)
                  {
                     // Both casts are direct, so they throw if the provider is not an
                     // IContentEditor or the index entry is not an ObjectDefinitionTypeList.
                     var document = (IContentEditor)dataProvider;
                     int nameID = objDefList.NameID;
                     ObjectDefinitionTypeList list = (ObjectDefinitionTypeList)document.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID);
                     list.Changed = true;
                     if (list.BuiltObject != null)
                     {
                        list.BuiltObject.BuildTask = null;
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// For each indexed expression that contains the old name, the renaming runs on a new
      /// MathOnlyObj built from it. When at least one occurrence was renamed, a FindItem pairing
      /// the original with the renamed form is queued, and the count is added to the child
      /// container's tally. Example: expressions in container A with 2 and 1 uses and in B with 3
      /// give {A:3, B:3}, total 6, reported as one message naming the owner.
      /// </summary>
      private IEnumerable<IErrorMessage> RenameExprList(HashSet<Guid> editableIdList, DeprecatedRenameObject nxtRename,
                                                        List<Engine.ExprIndexerItem> nxtList, MemberContainer owner)
      {
         Dictionary<Guid, int> renameDict = new Dictionary<Guid, int>();

         foreach (Engine.ExprIndexerItem nxt in nxtList)
         {
            Engine.MathOnlyObj changedExpr = nxt.MathOnly;
            if (changedExpr.ContainsNameID(nxtRename.NameID))
            {
               // RenameCount mutates renamedExpr, which becomes the ReplaceExpression; changedExpr
               // itself is kept as GoToExpr.
               Engine.MathOnlyObj renamedExpr = new Engine.MathOnlyObj(changedExpr);
               int renameCount = RenameCount(nxtRename, renamedExpr);
               if (renameCount > 0)
               {
                  var childContainer = dataProvider.Doc.ActiveLinkList.Get(nxt.ContainerId);
                  // When the child container cannot be found, the FindItem is still queued but its
                  // occurrences are left out of the reported total.
                  if (childContainer != null)
                  {
                     if (!renameDict.Keys.Contains(childContainer.ID))
                     {
                        renameDict.Add(childContainer.ID, 0);
                     }
                     renameDict[childContainer.ID] += renameCount;
                     editableIdList.Add(nxt.ContainerId);
                  }

                  FindItem findItem = new FindItem()
                  {
                     Expression = new Engine.MathOnlyObj(changedExpr),
                     GoToExpr = changedExpr,
                     ReplaceExpression = renamedExpr,
                     ContainerID = nxt.ContainerId
                  };

                  // Only the Expression shown in the find result has its highlight cleared;
                  // GoToExpr and ReplaceExpression are left as they are.
                  findItem.Expression.ClearHighlight();

                  buildData.DeprecatedResults.Add(findItem);
               }
            }
         }

         int totalCount = renameDict.Values.Sum();
         // No message is produced when nothing was renamed.
         if (totalCount > 0)
         {
            string tokenName = NameList.GetName(nxtRename.NameID);
            string tokenNamespace = NameList.GetNamespaceName(nxtRename.NameID);
            string msg = string.Format("The object {0} in namespace {1} is deprecated but {2} instances were found. Use Update deprecated in the Edit menu to update these expressions.",
                                tokenName, tokenNamespace, totalCount);

            yield return new ErrorMessage(validatorName, owner.Member.Name, msg);
         }
      }

      /// <summary>
      /// Renames this node if it carries the old name, then recurses into every property that is an
      /// ExprPropertyBase and into every child expression, summing the hits. Example: old(x,
      /// g(old)) with one more use inside a property of g returns 3, and all three nodes now carry
      /// NewNameID.
      /// </summary>
      private int RenameCount(DeprecatedRenameObject deprecated, Engine.MathOnlyObj expr)
      {
         int renameCount = 0;

         if (expr.NameID == deprecated.NameID)
         {
            expr.Rename(deprecated.NewNameID);
            renameCount++;
         }

         foreach (Engine.IProperty p in expr.Properties.Items)
         {
            Engine.ExprPropertyBase prop = p as Engine.ExprPropertyBase;
            if (prop != null)
            {
               renameCount += RenameCount(deprecated, prop.Expression);
            }
         }

         foreach (Engine.MathOnlyObj nxt in expr)
         {
            renameCount += RenameCount(deprecated, nxt);
         }

         return renameCount;
      }

      /// <summary>
      /// Counts occurrences with DeprecatedCount without changing anything, tallies them per child
      /// container, and builds one message. It gives the total and adds one line per child in the
      /// form "owner - child  (count)". No message is produced when the total is zero.
      /// </summary>
      private IEnumerable<IErrorMessage> CountExprList(DeprecatedRenameObject nxtUnused, List<Engine.ExprIndexerItem> nxtList, MemberContainer owner)
      {
         Dictionary<Guid, int> renameDict = new Dictionary<Guid, int>();

         foreach (Engine.ExprIndexerItem nxt in nxtList)
         {
            Engine.MathOnlyObj changedExpr = nxt.MathOnly;
            int countUnused = DeprecatedCount(nxtUnused.NameID, changedExpr);
            if (countUnused > 0)
            {
               var childContainer = dataProvider.Doc.ActiveLinkList.Get(nxt.ContainerId);
               if (childContainer != null)
               {
                  if (!renameDict.Keys.Contains(childContainer.ID))
                  {
                     renameDict.Add(childContainer.ID, 0);
                  }
                  renameDict[childContainer.ID] += countUnused;
               }
            }
         }

         int totalCount = renameDict.Values.Sum();
         if (totalCount > 0)
         {
            string tokenName = NameList.GetName(nxtUnused.NameID);
            string tokenNamespace = NameList.GetNamespaceName(nxtUnused.NameID);
            string msg = string.Format("The object {0} in namespace {1} is deprecated but {2} instances were found.\n", tokenName, tokenNamespace, totalCount);
            msg += string.Format("These objects were not renamed because {0} is not editable.", owner.Member.Name);

            foreach (var nxt in renameDict)
            {
               // Each key was added only after ActiveLinkList.Get returned a container for it.
               MemberContainer chilContainer = dataProvider.Doc.ActiveLinkList.Get(nxt.Key);
               msg += string.Format("\n   {0} - {1}  ({2})", owner.Member.Name, chilContainer.Member.Name, nxt.Value);
            }

            yield return new ErrorMessage(validatorName, msg);
         }
      }
   }
}
