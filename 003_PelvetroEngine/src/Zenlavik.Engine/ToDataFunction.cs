/*
 * Internal ToData function: with exactly one parameter, it converts that expression through
 * ToDataNamespace, using the executable, settings, commands and regions comparer to select
 * symbols. Otherwise it records an error and returns null.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
  public class ToDataFunction : FunctionBase
  {
    public ToDataFunction() : base(NamesInternal.ToData)
    {
    }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
      int variablesId = MathCommon.NameList.RegisterName("U", "Variables");
      yield return new MathOnlyObj(variablesId);
      yield return new MathOnlyObj(variablesId);
    }

    public override MathInfo Execute(
      MathInfo exprInfo, 
      MathBindingList bindings, 
      MathContext context, 
      DetailBuilder details)
    {
      if (exprInfo.ParameterCount != 1)
      {
        const string message = "The ToData function must have one parameter.";
        context.AddError(new ErrorMessage(message));
        return null;
      }

      // A new comparer is made for each call, built on the context's type comparer, so function
      // definitions are looked up there.
      var compare = new CompareExecutableAndSettingsAndRegions(context.TypeComparer);
      return exprInfo.Parameter(1).ToDataNamespace(compare);
    }
  }  
}
