/*
 * Collects objects that carry the Deprecated property at construction time, keyed by name and
 * parameter count. Validate then counts how often each one appears across the data provider's
 * expressions and yields one message for each deprecated object in use, followed by a sorted list
 * of owner and container names. After the loop, the collected list is stored in
 * MathCommon.DeprecatedData.
 */
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using static Pelvetro.Engine.MathCommon;

namespace Pelvetro.DataController
{
   class DeprecatedObjectValidator : IBuildValidator
   {
      private static readonly string validatorName = "Deprecated Object Validator";
      private readonly IDataProvider dataProvider;
      private readonly List<DeprecatedObject> deprecatedObjects = new List<DeprecatedObject>();

      public DeprecatedObjectValidator(SymBuildData buildData, IDataProvider dataProvider)
      {
         this.dataProvider = dataProvider;
         BuildDeprecatedObjectList(buildData);
      }

      private void BuildDeprecatedObjectList(SymBuildData buildData)
      {
         foreach (PelvetroObjectTypeList nxtTypeList in buildData.ObjectList)
         {
            foreach (IObjectDefinition nxtItem in nxtTypeList.Items)
            {
               foreach (ObjectProperty nextProp in nxtItem.GetProperties())
               {
                  if (nextProp.Expression.NameID == NamesProperties.Deprecated)
                  {
                     //underlying parameter count
                     int paramCount = nxtItem.TypeDefinition.ParameterCount;
                     //list objects and partial path are -1
                     if (nxtItem.IsListObject)
                     {
                        paramCount = -1;
                     }
                     //if the deprecated object is not already on the list, add it
                     var existing = deprecatedObjects.FirstOrDefault(item => item.NameID == nxtItem.NameID && item.ParameterCount == paramCount);
                     // A name and count pair is added only once, but the same name with different
                     // counts gives separate entries, for example f with 1 parameter and f with 2.
                     if (existing == null)
                     {
                        //create deprecated object and add it to the list
                        var nxtDeprecate = new DeprecatedObject(nxtItem.NameID, paramCount);
                        deprecatedObjects.Add(nxtDeprecate);
                     }
                  }
               }
            }
         }
      }

      public IEnumerable<IErrorMessage> Validate()
      {
         foreach (DeprecatedObject nxtUnused in deprecatedObjects)
         {
            // The set keeps each owner and container line once, even when several expressions in
            // it match, while useCount still adds every match.
            var useList = new HashSet<string>();
            var useCount = 0;
            foreach (ExprIndexerItem nxtExpr in dataProvider.ExpressionList)
            {
               MathOnlyObj testExpression = nxtExpr.MathOnly;
               var count = UseCount(nxtUnused, testExpression, false);
               if (count > 0)
               {
                  //the namespace of the expression being displayed
                  var container = dataProvider.Doc.ActiveLinkList.Get(nxtExpr.ContainerId);
                  //should be the SymObject
                  //ignore expressions from module if getting container returned null.
                  if (container != null)
                  {
                     var owner = dataProvider.Doc.ActiveLinkList.Owner(container);
                     useList.Add("\n   " + owner.Member.Name + " - " + container.Member.Name);
                     useCount += count;
                  }
               }
            }
            if (useCount > 0)
            {
               var objName = NameList.GetName(nxtUnused.NameID);
               var nameSpace = NameList.GetNamespaceName(nxtUnused.NameID);
               var msg = string.Format("The object {0} in namespace {1} is deprecated but {2} instances were found.", objName, nameSpace, useCount);
               foreach (var nxtMsg in useList.OrderBy(nxt => nxt))
                  msg += nxtMsg;
               var error = new ErrorMessage(validatorName, msg);
               yield return error;
            }
         }
         // Because Validate is an iterator, this assignment runs only after the caller has
         // enumerated every result.
         MathCommon.DeprecatedData.DeprecatedObjects = deprecatedObjects;
      }

      /// <summary>
      /// Counts matching nodes by name, and by parameter count unless the entry holds -1, then
      /// recurses into property expressions and parameters. For deprecated f with 2 parameters, the
      /// expression f(a, f(b)) gives 1: the outer call matches, and the inner call has 1 parameter
      /// and does not.
      /// </summary>
      private int UseCount(DeprecatedObject unused, MathOnlyObj expr, bool isProperty)
      {
         int count = 0;
         if (expr.NameID == unused.NameID)
         {
            //only check parameter count
            if (unused.ParameterCount < 0 || expr.ParameterCount == unused.ParameterCount)
               count++;
         }

         foreach (var nextProp in expr.Properties.Items)
         {
            var propExpr = nextProp as ExprPropertyBase;
            if (propExpr != null)
               count += UseCount(unused, propExpr.Expression, true);
         }
         foreach (var nextParam in expr)
         {
            count += UseCount(unused, nextParam, isProperty);
         }
         return count;
      }
   }
}
