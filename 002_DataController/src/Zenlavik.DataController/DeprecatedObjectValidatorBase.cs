/*
 * Shared base for validators that look for uses of a deprecated name, each of which supplies its
 * own Validate and uses the two helpers. BuildExprDictionary groups the expressions that contain
 * the name by the object container two levels above each expression's container (child, then
 * clause, then object). DeprecatedCount counts how often the name occurs in one expression tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Engine;

namespace Zenlavik.DataController
{
   internal abstract class DeprecatedObjectValidatorBase : Engine.IBuildValidator
   {
      public abstract IEnumerable<IErrorMessage> Validate();

      protected IDataProvider dataProvider;

      public DeprecatedObjectValidatorBase(IDataProvider dataProvider)
      {
         this.dataProvider = dataProvider;
      }

      /// <summary>
      /// An expression is taken when GetByName finds the name anywhere in it. Expressions whose
      /// container is not found in the link list are skipped.
      /// </summary>
      protected Dictionary<Guid, List<Engine.ExprIndexerItem>> BuildExprDictionary(int nameId)
      {
         Dictionary<Guid, List<Engine.ExprIndexerItem>> exprItems = new Dictionary<Guid, List<Engine.ExprIndexerItem>>();

         foreach (var nxtContainer in dataProvider.ExpressionList)
         {
            if (nxtContainer.MathOnly.GetByName(nameId) != null)
            {
               Engine.MemberContainer childContainer = dataProvider.Doc.ActiveLinkList.Get(nxtContainer.ContainerId);

               if (childContainer != null)
               {
                  var clauseContainer = dataProvider.Doc.ActiveLinkList.Owner(childContainer);
                  var objectContainer = dataProvider.Doc.ActiveLinkList.Owner(clauseContainer);

                  // The first expression for an object creates its list, and later ones are
                  // appended in the order of the expression list.
                  if (!exprItems.Keys.Contains(objectContainer.ID))
                  {
                     exprItems.Add(objectContainer.ID, new List<Engine.ExprIndexerItem>());
                  }

                  exprItems[objectContainer.ID].Add(nxtContainer);
               }
            }
         }

         return exprItems;
      }

      /// <summary>
      /// Counts the node itself, each expression property, and each child, recursively. The
      /// parameter count is never checked, so a name used at the root and inside one property
      /// counts as 2.
      /// </summary>
      protected int DeprecatedCount(int deprecatedNameId, Engine.MathOnlyObj expr)
      {
         int useCount = 0;

         if (expr.NameID == deprecatedNameId)
         {
            useCount++;
         }

         foreach (Engine.IProperty p in expr.Properties.Items)
         {
            Engine.ExprPropertyBase prop = p as Engine.ExprPropertyBase;
            if (prop != null)
            {
               useCount += DeprecatedCount(deprecatedNameId, prop.Expression);
            }
         }

         foreach (Engine.MathOnlyObj nxt in expr)
         {
            useCount += DeprecatedCount(deprecatedNameId, nxt);
         }

         return useCount;
      }
   }
}
