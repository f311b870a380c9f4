/*
 * Engine function that returns one ModifierKey-typed definition for each value of the WPF
 * ModifierKeys enumeration, registered under the "ModifierKeys" group. A call with any parameter
 * records an error and returns null.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlavik.WPF
{                  
   public class GetModifierKeysFunction : FunctionBase
   {
      public GetModifierKeysFunction() : base(NamesCore.GetModifierKeyDefinitions)
      {
      }

      public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) 
      {
         if (exprInfo.ParameterCount != 0)
         {
            context.AddError(new ErrorMessage($"The GetModifierKeyDefinitions function must have zero parameters."));
            return null;
         }

         return new MathInfo(NamesCode.List, GetModifierKeyDefinitionList(context), null, Predefined.TypeObject, context.TypeComparer);
      }

      IEnumerable<MathInfo> GetModifierKeyDefinitionList(MathContext context)
      {
         // Unlike the Key list, no Distinct is applied here, so every enum value, None included,
         // becomes an entry.
         foreach (ModifierKeys key in Enum.GetValues(typeof(ModifierKeys)))
         {
            string keyName = key.ToString();

            // Registration happens while the returned list is enumerated, not when Execute runs.
            int keyNameId = MathCommon.NameList.RegisterName(keyName, "ModifierKeys");
            MathOnlyObj keyType = MathCommon.NewTypeExpression(NamesTypes.ModifierKey);

            var definition = new PelvetroObjectDefinition(keyNameId, keyType, context.TypeComparer, null, false, false, false, false, false);
            yield return definition.ToSym(context.TypeComparer);
         }
      }
   }
}
