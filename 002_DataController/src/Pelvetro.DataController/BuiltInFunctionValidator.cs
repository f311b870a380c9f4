/*
 * Checks each built-in function name against the object definitions in the build data and yields
 * two kinds of errors: definitions whose items carry clauses, and definitions spread over more
 * than one item. Names with no definition list are skipped. Validate is an iterator, so the checks
 * run only as the caller enumerates them.
 */
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using static Pelvetro.Engine.MathCommon;

namespace Pelvetro.DataController
{
   class BuiltInFunctionValidator : IBuildValidator
   {
      private readonly SymBuildData buildData;

      public BuiltInFunctionValidator(SymBuildData buildData)
      {
         this.buildData = buildData;
      }

      public IEnumerable<IErrorMessage> Validate()
      {
         foreach (var builtInDef in BuiltInFunctions.Items)
         {
            var objDefList = buildData.GetObjectDefinitionList(builtInDef.NameID);
            if(objDefList != null)
            {
               foreach (var nxtObjDef in objDefList.Items)
               {
                  var symObjDef = (PelvetroObjectDefinition)nxtObjDef;
                  foreach(var definiton in symObjDef.SymItems)
                  {
                     if(definiton.Clauses.Count() > 0)
                     {
                        // One error is produced for each item that has clauses, so a definition
                        // with three such items yields three errors.
                        var msg = string.Format("{0} - Invalid built in function object, objects that represent built in functions can't have clauses.", NameList.GetName(nxtObjDef.NameID));
                        yield return new ObjectValidationError("BuiltInFunctionValidator", msg, nxtObjDef, ErrorMessageLevel.Error);
                     }
                  }

                  if(symObjDef.SymItems.Count() > 1)
                  {
                     // This error is raised against the whole definition list rather than the
                     // single definition.
                     var msg = string.Format("{0} - Invalid built in function object, built in functions shouldn't be defined in more than one place.", NameList.GetName(objDefList.NameID));
                     yield return new ObjectListValidationError("BuiltInFunctionValidator", msg, objDefList, ErrorMessageLevel.Error);
                  }
               }
            }
         }
      }
   }
}
