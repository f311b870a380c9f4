/*
 * Engine function that returns a fixed list of built-in type objects. The data provider generates
 * each one with Type as its only type and no properties. Execute checks that the call has no
 * parameters, then hands the provider and the type comparer to a lazy iterator that yields the
 * definitions in a set order. Adding a built-in type means adding one more yield line.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Collections.Generic;

namespace Zenlavik.WPF
{                  
   public class GetTypeObjectDefinitionsFunction : FunctionBase
   {
      public GetTypeObjectDefinitionsFunction() : base(NamesCore.GetTypeObjectDefinitions)
      {
      }

      public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) 
      {
         if (exprInfo.ParameterCount != 0)
         {
            // A call with arguments records the error on the context and returns null instead of a
            // list.
            context.AddError(new ErrorMessage($"The GetTypeObjectDefinitions function must have zero parameters."));
            return null;
         }

         // Only the comparer and the provider are passed on, so the iterator holds these two
         // references and not the whole context.
         var comparer = context.TypeComparer;
         var dataProvider = context.DataProvider;

         // Nothing is generated yet; each definition is built when the caller enumerates this
         // list.
         return new MathInfo(NamesCode.List, GetTypeDefinitionList(dataProvider, comparer), null, Predefined.TypeObject, comparer);
      }

      /// <summary>
      /// Each call creates a new enumerable that yields a new Type expression, so no two
      /// definitions share one.
      /// </summary>
      IEnumerable<MathOnlyObj> GetTypeDefinitionTypes()
      {
         yield return new MathOnlyObj(NamesTypes.Type);
      }

      /// <summary>
      /// Each entry passes a type name, a Type-only type list and null properties to
      /// GenerateObjectDefinition. It then converts the result to a symbol with the same comparer
      /// that the list uses.
      /// </summary>
      IEnumerable<MathInfo> GetTypeDefinitionList(IObjectDataProvider dataProvider, ITypeComparer typeComparer)
      {
         // Null for every entry, so the generated definitions carry no properties.
         MathInfo properties = null;

         // The yields run in this order, which is the order the list presents. The list holds 24
         // entries.
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Bool, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Color, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.ExecutionDetails, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Gesture, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Key, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Location, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Library, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.ModifierKey, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Integer, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Namespace, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Notation, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Null, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Object, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.ObjectDefinition, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.PatternMatch, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Property, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Real, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.RenderingName, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Style, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.TextStyle, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Type, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.None, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Value, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
         yield return dataProvider.GenerateObjectDefinition(NamesTypes.Void, GetTypeDefinitionTypes(), properties).ToSym(typeComparer);
      }
   }      
}
