/*
 * Engine function that returns one Key-typed definition for each distinct name in the WPF Key
 * enumeration. Any parameter is rejected with an error and a null result.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlavik.WPF
{                  
   public class GetKeyDefinitionsFunction : FunctionBase
   {
      public GetKeyDefinitionsFunction() : base(NamesCore.GetKeyDefinitions)
      {
      }

      public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) 
      {
         if (exprInfo.ParameterCount != 0)
         {
            context.AddError(new ErrorMessage($"The GetKeyDefinitions function must have zero parameters."));
            return null;
         }

         // The list is enumerated lazily, so names are registered only when it is read.
         return new MathInfo(NamesCode.List, GetKeyDefinitionList(context), null, Predefined.TypeObject, context.TypeComparer);
      }

      IEnumerable<MathInfo> GetKeyDefinitionList(MathContext context)
      {
         // Some Key members share one numeric value. GetValues yields that value once per member,
         // and ToString gives the same name each time, so Distinct keeps a single definition per
         // name.
         var keys = KeyStrings().Distinct();
         foreach (string keyName in keys)
         {
            // Names go into the "Keys" group, and the returned id names the definition.
            int keyNameId = MathCommon.NameList.RegisterName(keyName, "Keys");
            MathOnlyObj keyType = MathCommon.NewTypeExpression(NamesTypes.Key);

            var definition = new PelvetroObjectDefinition(keyNameId, keyType, context.TypeComparer, null, false, false, false, false, false);
            yield return definition.ToSym(context.TypeComparer);
         }
      }

      IEnumerable<string> KeyStrings()
      {
         foreach (Key key in Enum.GetValues(typeof(Key)))
            yield return key.ToString();
      }

   }
}
