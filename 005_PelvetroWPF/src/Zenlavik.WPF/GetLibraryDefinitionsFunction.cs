/*
 * Engine function that lists library definitions: a fixed Base entry first, then one entry for
 * each Library member that the data provider returns, in reversed order. Any parameter produces an
 * error and a null result.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.WPF
{                
   public class GetLibraryDefinitionsFunction : FunctionBase
   {
      public GetLibraryDefinitionsFunction() : base(NamesCore.GetLibraryDefinitions)
      {
      }

      public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) 
      {
         if (exprInfo.ParameterCount != 0)
         {
            context.AddError(new ErrorMessage($"The GetLibraryDefinitions function must have zero parameters."));
            return null;
         }

         // The list is built lazily, so the data provider is queried only when the list is
         // enumerated.
         return new MathInfo(NamesCode.List, GetLibraryDefinitionList(context), null, Predefined.TypeObject, context.TypeComparer);
      }

      IEnumerable<MathInfo> GetLibraryDefinitionList(MathContext context)
      {
         var baseLibType = MathCommon.NewTypeExpression(NamesTypes.Library);
         var baseDef = new PelvetroObjectDefinition(NamesSym.Base, baseLibType, context.TypeComparer, null, false, false, false, false, false);
         // Base is yielded even when the provider holds no libraries.
         yield return (baseDef.ToSym(context.TypeComparer));

         // Reverse buffers the provider's whole sequence before the first library entry is
         // produced. Containers of other member types are skipped.
         foreach (var obj in context.DataProvider.GetLibraryContainers(-1).Reverse())
         {
            if (obj.MemberType != Engine.MemberType.Library)
               continue;

            // Each entry gets a fresh type expression and does not share the Base one.
            baseLibType = MathCommon.NewTypeExpression(NamesTypes.Library);
            baseDef = new PelvetroObjectDefinition(obj.Member.NameID, baseLibType, context.TypeComparer, null, false, false, false, false, false);
            yield return (baseDef.ToSym(context.TypeComparer));
         }
      }
   }      
}
