using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController;

// Builds the display objects of expressions from the renderings in their object definitions.
// A rendering found once is kept in the RenderingCache; an expression whose rendering key has not
// changed since it was last generated keeps its display, and only its parameters are looked at again.
public class MathObjectGenerator
{
    private readonly IDataProvider dataProvider;

    public MathObjectGenerator(IDataProvider dataProvider)
    {
        this.dataProvider = dataProvider;
    }

    /// <summary>
    /// A missing display is rebuilt first so that DisplayExpr can be used below. Generation runs
    /// only when the key differs from the stored one. Parameters are updated on every call, so a
    /// changed inner expression is regenerated even when the outer rendering is kept.
    /// </summary>
    public void Update(SymExpression expr, DocumentSettingInfo settings, ITypeComparer typeComparer)
    {
        if (expr.DisplayExpr == null)
        {
            expr.Reset(expr.Owner);
        }

        RenderingKey key = new RenderingKey(expr.MathExpr, settings, null, false, false, false);
        if (!key.Equals(expr.RenderKey))
        {
            Generate(expr.DisplayExpr, expr.MathExpr, key, settings, typeComparer);
            expr.RenderKey = key;
        }

        foreach (ParamDispObj param in expr.DisplayExpr.Parameters)
        {
            Update(param.MExpr, settings, typeComparer);
        }
    }

    /// <summary>
    /// This overload stores no key, so the display is always regenerated.
    /// </summary>
    public void Update(MathObj mathObject, DocumentSettingInfo settings, ITypeComparer typeComparer)
    {
        MathOnlyObj expr = mathObject.ToExpression();
        Generate(mathObject, expr, new RenderingKey(expr, settings, null, false, false, false), settings, typeComparer);

        foreach (ParamDispObj param in mathObject.Parameters)
        {
            Update(param.MExpr, settings, typeComparer);
        }
    }

    /// <summary>
    /// If no rendering is found, the default display is used and the parameters are left as they
    /// are.
    /// </summary>
    private void Generate(MathObj display, MathOnlyObj expr, RenderingKey key, DocumentSettingInfo settings, ITypeComparer typeComparer)
    {
        MathOnlyObj rendering = GetRendering(expr, key, settings, typeComparer);
        if (rendering == null)
        {
            display.GenerateDefaultDisplayObject(expr);
            return;
        }

        display.Update(expr.NameID, rendering, dataProvider.GetClassConverter(settings.Notation.NameID), false);

        // The parameters of a rendering stand for the parameters of the expression: give each its own expression.
        foreach (ParamDispObj param in display.Parameters)
        {
            // ParamIndex is 1-based. An index outside 1..ParameterCount keeps its current
            // expression; for example, ParamIndex 3 on a two-parameter expression is skipped.
            if (param.ParamIndex >= 1 && param.ParamIndex <= expr.ParameterCount)
            {
                param.MExpr = new SymExpression(new MathOnlyObj(expr.Parameter(param.ParamIndex))) { ParentObj = param };
            }
        }
    }

    /// <summary>
    /// A null result is not cached, so type inference runs again on every later lookup of that key.
    /// </summary>
    private MathOnlyObj GetRendering(MathOnlyObj expr, RenderingKey key, DocumentSettingInfo settings, ITypeComparer typeComparer)
    {
        MathOnlyObj rendering = RenderingCache.Lookup(key);
        if (rendering == null)
        {
            MathInfo exprInfo = TypeInferencer.Inference(expr, typeComparer);
            MathInfo notation = TypeInferencer.Inference(settings.Notation, typeComparer);
            MathInfo generated = new RenderNameData(exprInfo, notation, dataProvider).RenderingGeneratorInfo;
            if (generated != null)
            {
                rendering = new MathOnlyObj(generated);
                RenderingCache.Add(key, rendering);
            }
        }
        return rendering;
    }
}
