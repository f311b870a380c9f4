 /*
  * Supplies two internal functions, GetValue and GetRendering, through the GetFunctions iterator.
  * GetValue reads a number from its argument's own value or from a Value property of the
  * argument's object definition. GetRendering passes its two arguments and the data provider to
  * RenderNameData and returns the rendering generator info that object builds.
  */
 using System.Collections.Generic;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController;

public static class RenderingBuiltInFunctions
  {
  public static IEnumerable<IInternalFunction> GetFunctions()
    {
    yield return new GetValueFunction();
    yield return new GetRenderingFunction();
    }
  }

internal class GetValueFunction : FunctionBase
  {
  public GetValueFunction() : base(NamesInternal.GetValue) { }

  /// <summary>
  /// Both entries use the same name, "U", registered in "Variables"; RegisterName runs on every
  /// enumeration.
  /// </summary>
  protected override IEnumerable<MathOnlyObj>? GetTypes()
    {
    int varUnitNameId = MathCommon.NameList.RegisterName("U", "Variables");
    yield return new MathOnlyObj(varUnitNameId);
    yield return new MathOnlyObj(varUnitNameId);
    }

  public override MathInfo? Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
    // Any parameter count other than one adds an error and returns null.
    if (exprInfo.ParameterCount != 1)
      {
      context.AddError(
        new ErrorMessage(string.Format("The GetValue function must have one parameter.")));
      return null;
      }
    MathInfo expr = exprInfo.Parameter(1);

    // A parameter that carries its own value is returned as an inferred number, and no definition
    // is looked up.
    if (expr.Value is not null)
      return TypeInferencer.Inference(MathCommon.NewNumber(expr.Value.Value), context.TypeComparer);

    // The data provider must be an IDataProvider for this cast to succeed. The first Value
    // property with exactly one parameter supplies the result; with no such property or no
    // definition, null is returned.
    MathObjectDefinition? def = ((IDataProvider)context.DataProvider).GetObjectDefinition(expr);
    if (def is not null)
      {
      foreach (ObjectProperty item in def.GetProperties())
        {
        if (item.Expression.NameID == NamesCore.Value && item.Expression.ParameterCount == 1)
          {
          // We found a value. 
          return TypeInferencer.Inference(item.Expression.Parameter(1), context.TypeComparer);
          }
        }
      }
    return null;
    }
  }


internal class GetRenderingFunction : FunctionBase
  {
  public GetRenderingFunction() : base(NamesInternal.GetRendering) { }

  protected override IEnumerable<MathOnlyObj>? GetTypes()
    {
    // Three entries: Object, RenderingName and ObjectRendering.
    yield return new MathOnlyObj(NamesTypes.Object);
    yield return new MathOnlyObj(NamesTypes.RenderingName);
    yield return new MathOnlyObj(NamesTypes.ObjectRendering);
    }

  public override MathInfo? Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
    // Any parameter count other than two adds an error and returns null.
    if (exprInfo.ParameterCount != 2)
      {
      context.AddError(new ErrorMessage("The GetRendering function must have two parameters."));
      return null;
      }
    MathInfo validNameInfo = exprInfo.Parameter(1);
    MathInfo renderingNameInfo = exprInfo.Parameter(2);

    RenderNameData nameData = new RenderNameData(validNameInfo, renderingNameInfo, (IDataProvider)context.DataProvider);

    return nameData.RenderingGeneratorInfo;
    }
  }
