/*
 * Internal FromData function: given exactly one parameter, it returns that expression with the
 * namespace moved up one step at every level of the tree. GetTypes reports a variable named U from
 * the Variables namespace for both of its entries.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
  public class FromDataFunction : FunctionBase
  {
    public FromDataFunction() : base(NamesInternal.FromData)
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
      // Any other parameter count records an error and returns null.
      if (exprInfo.ParameterCount != 1)
      {
        const string message = "The FromData function must have one parameter.";
        context.AddError(new ErrorMessage(message));
        return null;
      }

      return MoveNamespaceUp(exprInfo.Parameter(1));
    }

    /// <summary>
    /// Moves this node's namespace up, then recurses into each parameter of the moved node. A
    /// non-null result from a parameter counts as a change; Replace is called only when at least
    /// one parameter changed, and otherwise the moved node is returned as it is.
    /// </summary>
    private MathInfo MoveNamespaceUp(MathInfo expr)
    {
      MathInfo oneUp = MathInfo.MoveNamespaceUp(expr);

      bool changedOneParameter = false;
      var newParameters = new List<MathInfo>();
      foreach (var param in oneUp.Parameters)
      {
        var fixedParam = MoveNamespaceUp(param);
        if (fixedParam != null)
        {
          newParameters.Add(fixedParam);
          changedOneParameter = true;
        }
        else
        {
          newParameters.Add(param);
        }
      }

      if (!changedOneParameter) return oneUp;

      return oneUp.Replace(newParameters);
    }
  }  
}
