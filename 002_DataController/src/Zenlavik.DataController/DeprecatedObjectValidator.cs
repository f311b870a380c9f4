/*
 * Reports where objects marked as deprecated are still used in expressions. The constructor scans
 * the build data once and records each distinct pair of name and parameter count for definitions
 * that carry the Deprecated property. Validate walks every expression from the data provider and
 * counts matches recursively. For each deprecated object that is used, it yields one message with
 * the total count and a sorted list of the places where it was found. The deprecated list is
 * stored in DeprecatedData only once enumeration of Validate reaches the end.
 */
using System.Collections.Generic;
using Zenlavik.Engine;
using Zenlavik.Engine.MathCommon;
using System.Linq;

namespace Zenlavik.DataController
{
   class DeprecatedObjectValidator : IBuildValidator
   {
      readonly IDataProvider dataProvider;
      readonly List<DeprecatedObject> deprecatedObjects = new List<DeprecatedObject>();
      static readonly string validatorName = "Deprecated Object Validator";

      public DeprecatedObjectValidator(PelvetroBuildData buildData, IDataProvider dataProvider)
      {
         this.dataProvider = dataProvider;
         BuildDeprecatedObjectList(buildData);
      }

      private void BuildDeprecatedObjectList(PelvetroBuildData buildData)
      {
         foreach (PelvetroObjectTypeList nxtList in buildData.ObjectList)
         {
            foreach (IObjectDefinition nxtItem in nxtList.Items)
            {
               foreach (ObjectProperty nxtProp in nxtItem.GetProperties())
               {
                  if (nxtProp.Expression.NameID == NamesProperties.Deprecated)
                  {
                     int paramCount = nxtItem.TypeDefinition.ParameterCount;
                     if (nxtItem.IsListObject)
                     {
                        // List objects are recorded with -1, which UseCount treats as matching any
                        // parameter count.
                        paramCount = -1;
                     }

                     // A name and count pair that is already recorded is not added again, so two
                     // definitions named the same with two parameters give one entry.
                     DeprecatedObject existingDeprecated = deprecatedObjects.FirstOrDefault(item => item.NameID == nxtItem.NameID &&
                                                             item.ParameterCount == paramCount);
                     if (existingDeprecated == null)
                     {
                        DeprecatedObject nextDeprecated = new DeprecatedObject(nxtItem.NameID, paramCount);
                        deprecatedObjects.Add(nextDeprecated);
                     }
                  }
               }
            }
         }
      }

      public IEnumerable<IErrorMessage> Validate()
      {
         foreach (DeprecatedObject nxtDeprecated in deprecatedObjects)
         {
            // The set lists each "owner - child" pair once, even when it appears in several
            // expressions, while totalCount still adds every use.
            HashSet<string> elementNameList = new HashSet<string>();
            int totalCount = 0;

            foreach (ExprIndexerItem nxtExpr in dataProvider.ExpressionList)
            {
               MathOnlyObj nxtMathObj = nxtExpr.MathOnly;
               int deprecated = UseCount(nxtDeprecated, nxtMathObj, false);
               if (deprecated > 0)
               {
                  MemberContainer childContainer = dataProvider.Doc.ActiveLinkList.Get(nxtExpr.ContainerId);
                  // Expressions whose container is not found in the link list are neither counted
                  // nor listed.
                  if (childContainer != null)
                  {
                     MemberContainer clauseContainer = dataProvider.Doc.ActiveLinkList.Owner(childContainer);
                     // Each entry starts with a newline and indent, so the appended entries form
                     // an indented list under the message.
                     elementNameList.Add("\n   " + clauseContainer.Member.Name + " - " + childContainer.Member.Name);
                     totalCount += deprecated;
                  }
               }
            }

            if (totalCount > 0)
            {
               string tokenName = NameList.GetName(nxtDeprecated.NameID);
               string tokenNamespace = NameList.GetNamespaceName(nxtDeprecated.NameID);
               string msg = string.Format("The object {0} in namespace {1} is deprecated but {2} instances were found.",
                                   tokenName, tokenNamespace, totalCount);

               // Sorted so the listed order does not depend on the order of the expression list.
               foreach (string nxtName in elementNameList.OrderBy(nxt => nxt))
               {
                  msg += nxtName;
               }

               yield return new ErrorMessage(validatorName, msg);
            }
         }

         // Runs only after every message has been yielded; if the caller stops enumerating early,
         // this assignment never happens.
         Engine.MathCommon.DeprecatedData.DeprecatedObjects = deprecatedObjects;
      }

      /// <summary>
      /// Counts the node itself, then recurses into each expression property and each child node.
      /// For example, with a deprecated name f and count -1, the expression f(g(f(x))) gives 2.
      /// </summary>
      private int UseCount(DeprecatedObject unused, Engine.MathOnlyObj expr, bool isProperty)
      {
         int useCount = 0;

         if (expr.NameID == unused.NameID)
         {
            // A recorded count of 2 matches only uses with two parameters, while -1 matches a use
            // with any number of parameters.
            if (unused.ParameterCount < 0 || expr.ParameterCount == unused.ParameterCount)
            {
               useCount++;
            }
         }

         foreach (IProperty p in expr.Properties.Items)
         {
            ExprPropertyBase prop = p as ExprPropertyBase;
            if (prop != null)
            {
               useCount += UseCount(unused, prop.Expression, true);
            }
         }

         foreach (MathOnlyObj nxt in expr)
         {
            useCount += UseCount(unused, nxt, isProperty);
         }

         return useCount;
      }
   }
}
