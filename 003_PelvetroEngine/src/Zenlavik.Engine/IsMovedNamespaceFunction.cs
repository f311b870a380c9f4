/*
 * Internal IsMovedNamespace function: given one parameter, it returns true only when that
 * expression is data and its symbol passes the executable, settings, commands and regions test.
 * ToData hands the same comparer to ToDataNamespace.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
  public class IsMovedNamespaceFunction : FunctionBase
  {
    public IsMovedNamespaceFunction() : base(NamesInternal.IsMovedNamespace)
    {
    }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
      yield return new MathOnlyObj(NamesTypes.Object);
      yield return new MathOnlyObj(NamesTypes.Bool);
    }

    public override MathInfo Execute(
      MathInfo exprInfo, 
      MathBindingList bindings, 
      MathContext context, 
      DetailBuilder details)
    {
      if (exprInfo.ParameterCount != 1)
      {
        const string message = "The IsMovedNamespace function must have one parameter.";
        context.AddError(new ErrorMessage(message));
        return null;
      }

      var expr = exprInfo.Parameter(1);
      // A non-data expression gives false without consulting the comparer.
      if (!expr.IsData) return Predefined.LogicFalse;

      var compare = new CompareExecutableAndSettingsAndRegions(context.TypeComparer);
      var symComparer = new SymComparerItem(expr);
      if (!compare.IsIncluded(symComparer)) return Predefined.LogicFalse;

      return Predefined.LogicTrue;
    }
  }  
}
