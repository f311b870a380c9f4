using System;

namespace Zenlavik.Engine
{
  public class AutocompleteEntry
  {
    /// <summary>
    /// Set only by the MathInfo constructor. Entries built from a MathOnlyObj always count as not
    /// monoid.
    /// </summary>
    private readonly bool isMonoid;

    public AutocompleteEntry(MathOnlyObj expr)
    {
      Expression = expr;
    }

    public AutocompleteEntry(MathInfo expr)
    {
      isMonoid = expr.IsMonoid;
      Expression = new MathOnlyObj(expr);
    }

    /// <summary>
    /// Case-insensitive prefix match in the current culture. An empty search matches every name.
    /// </summary>
    public static bool Matches(string search, string autocompleteEntryName)
    {
      return autocompleteEntryName.StartsWith(search, StringComparison.CurrentCultureIgnoreCase);
    }

    public MathOnlyObj Expression { get; set; }

    public MathOnlyObj BuiltExpression { get; private set; }

    public MathInfo RequiredType { get; set; }

    public AutocompleteDisplayType DisplayType;

    public bool IsAutocompleteFunction;

    public void BuildAutocompleteExpression()
    {
      BuiltExpression = Expression;
    }

    // user selects an autocomplete item with the space bar and subExpr is
    //   the current subExpression
    public void BuildAutocompleteSpace(MathOnlyObj subExpr)
    {
      // Fills the first empty box of a copy. With no empty box, BuiltExpression keeps whatever it
      // held before.
      if (IsAutocompleteFunction)
      {
        var expr = new MathOnlyObj(Expression);
        var didFill = ReplaceFirstEmptyBox(expr, subExpr);
        if (didFill)
        {
          BuiltExpression = expr;
        }
      }
      else
      {
        // Replaces the first parameter of a copy. With no parameters, BuiltExpression is left
        // unchanged.
        if (Expression.ParameterCount > 0)
        {
          BuiltExpression = new MathOnlyObj(Expression);
          BuiltExpression.Parameter(1).ReplaceBy(subExpr, false);
        }
      }
    }

    // user selects autocomplete item with the control+space bar and subExpr is
    //   the current subExpression
    public void BuildAutocompleteCtrlSpace(MathInfo subExpr, ITypeComparer typeComparer)
    {
      if (IsAutocompleteFunction)
      {
        // build a new expression and fill it, then set BuiltExpression to it

        var newExpr = new MathOnlyObj(Expression);
        var expressionIsFilled = true;

        // Each child of subExpr fills the next empty box, in order.
        foreach (var childExpr in subExpr)
        {
          var newChildExpr = new MathOnlyObj(childExpr);
          var didFill = ReplaceFirstEmptyBox(newExpr, newChildExpr);

          if (!didFill)
          {
            // A monoid grows by one appended box for each surplus child. Any other function stops,
            // and BuiltExpression keeps its previous value.
            if (isMonoid)
            {
              // this is a monoid so we can safely add a new empty box
              // to this expression

              newExpr.Add(MathCommon.NewEmptyBox());
              ReplaceFirstEmptyBox(newExpr, newChildExpr);
            }
            else
            {
              expressionIsFilled = false;
              break;
            }
          }
        }

        if (expressionIsFilled)
        {
          BuiltExpression = newExpr;
        }
      }
      else
      {
        // if one of Expr's definitions is a list then do not autocomplete
        // (since it should be split in at least two parts)

        bool expressionIsList = false;
        var objList = typeComparer.GetObjectDefinitionList(Expression.NameID);
        if (objList != null)
        {
          foreach (var objDef in objList.Items)
          {
            if (objDef.IsListObject)
            {
              expressionIsList = true;
              break;
            }
          }
        }

        // Needs at least as many parameters in Expression as children in subExpr. For example,
        // with 3 and 2, parameters 1 and 2 come from subExpr and parameter 3 from Expression.
        if (!expressionIsList && Expression.ParameterCount >= subExpr.ParameterCount)
        {
          // a normal object shares the same parameters as the selected child
          //   expressions , subExpr, so we don't need to take out any parameters
          //   (because they are already gone!)
          var newExpr = new MathInfo(Expression, typeComparer);
          // add in the extra parameters from subExpr
          var paramList = new System.Collections.Generic.List<MathInfo>();
          foreach (var param in subExpr)
          {
            paramList.Add(param);
          }

          // add in missing parameters from Expr
          for (int parameterID = paramList.Count + 1; parameterID <= newExpr.ParameterCount; ++parameterID)
          {
            paramList.Add(newExpr.Parameter(parameterID));
          }

          newExpr = newExpr.Replace(paramList);
          BuiltExpression = new MathOnlyObj(newExpr);
        }
        else
        {
          // A list object needs at least two parameters and takes only subExpr's children. If
          // neither branch applies, BuiltExpression is unchanged.
          if (expressionIsList && Expression.ParameterCount >= 2)
          {
            var newExpr = new MathInfo(Expression, typeComparer);
            // add in the extra parameters from subExpr
            var paramList = new System.Collections.Generic.List<MathInfo>();
            foreach (var param in subExpr)
            {
              paramList.Add(param);
            }

            newExpr = newExpr.Replace(paramList);
            BuiltExpression = new MathOnlyObj(newExpr);
          }
        }
      }
    }

    /// <summary>
    /// Depth-first: checks the expression itself before its parameters and fills at most one box
    /// per call.
    /// </summary>
    private bool ReplaceFirstEmptyBox(MathOnlyObj expr, MathOnlyObj replacement)
    {
      if (expr.NameID == NamesCore.EmptyBox)
      {
        expr.ReplaceBy(replacement);
        return true;
      }
      else
      {
        foreach (var parameter in expr)
        {
          var isReplaced = ReplaceFirstEmptyBox(parameter, replacement);
          if (isReplaced) return true;
        }
      }
      return false;
    }

    public override string ToString()
    {
      return string.Format("AutocompleteEntry : {0}", Expression);
    }
  }
}
