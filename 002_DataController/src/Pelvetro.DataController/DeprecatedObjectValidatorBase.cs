/*
 * Shared helpers for validators that deal with deprecated names. BuildExprDictionary groups the
 * expressions that contain a given name by the ID of the owner of their container. Expressions
 * whose container is not in the link list are skipped. DeprecatedCount counts occurrences of a
 * name recursively by name only, ignoring parameter count.
 */
using System;
using System.Collections.Generic;
using Pelvetro.Engine;
using static Pelvetro.Engine.MathCommon;

namespace Pelvetro.DataController
{
   abstract class DeprecatedObjectValidatorBase : IBuildValidator
   {
      protected IDataProvider dataProvider;

      public abstract IEnumerable<IErrorMessage> Validate();

      public DeprecatedObjectValidatorBase(IDataProvider dataProvider)
      {
         this.dataProvider = dataProvider;
      }

      protected Dictionary<Guid, List<ExprIndexerItem>> BuildExprDictionary(int nameId)
      {
         var exprDict = new Dictionary<Guid, List<ExprIndexerItem>>();
         foreach (var nxtExpr in dataProvider.ExpressionList)
         {
            if (nxtExpr.MathOnly.GetByName(nameId) != null)
            {
               //The namespace we're finding
               var container = dataProvider.Doc.ActiveLinkList.Get(nxtExpr.ContainerId);
               //Check if the symobject, ignore expressions from the modules
               if (container != null)
               {
                  //This should be the SymObject
                  var owner = dataProvider.Doc.ActiveLinkList.Owner(container);

                  // The first matching expression for an owner creates that owner's list, and
                  // later ones are appended to it.
                  if (!exprDict.Keys.Contains(owner.ID))
                     exprDict.Add(owner.ID, new List<ExprIndexerItem>());
                  exprDict[owner.ID].Add(nxtExpr);
               }
            }
         }
         return exprDict;
      }

      /// <summary>
      /// Counts every node with the name, including those inside property expressions and
      /// parameters, so with g deprecated, g(g(x)) gives 2.
      /// </summary>
      protected int DeprecatedCount(int deprecatedNameId, MathOnlyObj expr)
      {
         int count = 0;
         if (expr.NameID == deprecatedNameId)
            count++;
         foreach (var nextProp in expr.Properties.Items)
         {
            var propExpr = nextProp as ExprPropertyBase;
            if (propExpr != null)
               count += DeprecatedCount(deprecatedNameId, propExpr.Expression);
         }
         foreach (var nextParam in expr)
         {
            count += DeprecatedCount(deprecatedNameId, nextParam);
         }
         return count;
      }
   }
}
