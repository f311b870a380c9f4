/*
 * Describes one size link of a symbol: which object it follows, both by reference and by index,
 * along which direction, and an optional base size. ToExpression writes the link as a
 * three-parameter ScalesTo1 expression that SymObj reads back.
 */
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
  public class SymScaleObj : XMLRegistered
  {
    public MathDispObj ScaleObj;
    public HorVerType Dir;
    public double? ScaleBaseSize;
    public int ScaleObjIndex;

    /// <summary>
    /// A parameter reports its math expression's name and a group reports "Group". Anything else,
    /// including no object, reports "?".
    /// </summary>
    public string Name
    {
      get
      {
        ParamDispObj paramObj = ScaleObj as ParamDispObj;
        if (paramObj != null)
        {
          return paramObj.MExpr.MathExpr.Name;
        }
        if (ScaleObj is MathGroupObj)
        {
          return "Group";
        }
        return "?";
      }
    }

    public SymScaleObj()
    {

    }
    public SymScaleObj(MathDispObj scaleObj, HorVerType ADir)
    {
      ScaleObj = scaleObj;
      Dir = ADir;
    }

    /// <summary>
    /// ScaleObj must be set. The saved size is the linked object's current width, or its height for
    /// a vertical link. It is written in the parameter order direction, index, size, which matches
    /// what SymObj.BuildScalesTo1Object reads.
    /// </summary>
    internal MathOnlyObj ToExpression()
    {
      double size = ScaleObj.XSize;
      if (Dir == HorVerType.Vertical)
        size = ScaleObj.YSize;

      MathOnlyObj scaleListExpr = new MathOnlyObj(NamesRenderingDefinition.ScalesTo1);
      scaleListExpr.Add(ToDirExpression());
      scaleListExpr.Add(MathCommon.NewNumber(ScaleObjIndex));
      scaleListExpr.Add(MathCommon.NewNumber(size));
      return scaleListExpr;
    }
    MathOnlyObj ToDirExpression()
    {
      switch (Dir)
      {
        case HorVerType.Horizontal:
          return new MathOnlyObj(NamesRenderingDefinition.Horizontal);
        case HorVerType.Vertical:
          return new MathOnlyObj(NamesRenderingDefinition.Vertical);
        default:
          return new MathOnlyObj(NamesRenderingDefinition.Vertical);
      }
    }
  }
}
