/*
 * Checks object definitions whose name matches a built-in function. For each built-in function, it
 * looks up the object definition list with that name and reports a Severe error for every item
 * that has clauses. It reports another Severe error for the whole list when one definition has
 * more than one item. Validate is an iterator, so the checks run only as the caller enumerates the
 * errors.
 */
using System.Linq;
using Zenlavik.Engine;
using Zenlavik.Engine.MathCommon;
using System.Collections.Generic;

namespace Zenlavik.DataController
{
   class BuiltInFunctionValidator : Engine.IBuildValidator
   {
      const string validatorName = "BuiltInFunctionValidator";

      readonly PelvetroBuildData buildData;

      public BuiltInFunctionValidator(PelvetroBuildData buildData)
      {
         this.buildData = buildData;
      }


      public IEnumerable<IErrorMessage> Validate()
      {
         foreach (var nxt in BuiltInFunctions.Items)
         {
            IObjectTypeList objDefList = buildData.GetObjectDefinitionList(nxt.NameID);

            // Built-in functions with no matching object definitions produce no errors.
            if (objDefList != null)
            {
               foreach (IObjectDefinition nxtObjDef in objDefList.Items)
               {
                  PelvetroObjectDefinition pelvetroObjDef = (PelvetroObjectDefinition)nxtObjDef;

                  foreach (var pelvetroItem in pelvetroObjDef.PelvetroItems)
                  {
                     // The check runs per item, so one definition with three items that have
                     // clauses yields three errors.
                     if (pelvetroItem.Clauses.Count() > 0)
                     {
                        string msg = $"{NameList.GetName(nxtObjDef.NameID)} - Invalid built in function object, objects that represent built in functions can't have clauses.";
                        yield return new ObjectValidationError(validatorName, msg, nxtObjDef, ErrorMessageLevel.Severe);
                     }
                  }

                  // The item count is checked per definition, but the error is raised against the
                  // whole list.
                  if (pelvetroObjDef.PelvetroItems.Count() > 1)
                  {
                     string msg = $"{NameList.GetName(objDefList.NameID)} - Invalid built in function object, built in functions shouldn't be defined in more than one place.";
                     yield return new ObjectListValidationError(validatorName, msg, objDefList, ErrorMessageLevel.Severe);
                  }
               }
            }
         }
      }
   }
}
