/*
 * Engine function that returns one Color-typed object definition for each property name that
 * reflection finds on the WPF Colors class. A call with any parameters records an error and
 * returns null.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlavik.WPF
{                  
   public class GetColorDefinitionsFunction : FunctionBase
   {
      public GetColorDefinitionsFunction() : base(NamesCore.GetColorDefinitions)
      {
      }

      public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) 
      {
         if (exprInfo.ParameterCount != 0)
         {
            context.AddError(new ErrorMessage($"The GetColorDefinitions function must have zero parameters."));
            return null;
         }

         // The list is backed by a lazy iterator, so names are registered only when the result is
         // enumerated, and again on each enumeration.
         return new MathInfo(NamesCode.List, GetColorDefinitionList(context), null, Predefined.TypeObject, context.TypeComparer);
      }

      IEnumerable<MathInfo> GetColorDefinitionList(MathContext context)
      {
         // GetRuntimeProperties lists the class's properties, and their names become the
         // definition names.
         var colorNames = typeof(Colors).GetRuntimeProperties().Select(c => c.Name);
         foreach (string colorName in colorNames)
         {
            // Registers the name in the "Colors" group and returns the id that the definition is
            // keyed by.
            int colorNameId = MathCommon.NameList.RegisterName(colorName, "Colors");
            MathOnlyObj colorType = MathCommon.NewTypeExpression(NamesTypes.Color);

            var definition = new PelvetroObjectDefinition(colorNameId, colorType, context.TypeComparer, null, false, false, false, false, false);
            yield return definition.ToSym(context.TypeComparer);
         }
      }
   }
}
