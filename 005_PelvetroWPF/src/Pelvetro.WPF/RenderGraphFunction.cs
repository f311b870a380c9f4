/*
 * Exposes graph rendering as a one-argument function. The argument and the context's data provider
 * are handed to GraphPlot.Graph, and its result is returned unchanged. ImageToFile uses the same
 * call for graph arguments.
 */
using System.Collections.Generic;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF;

class RenderGraphFunction : FunctionBase
{
    public RenderGraphFunction()
        : base(NamesInternal.RenderGraph) { }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Text);
        yield return new MathOnlyObj(NamesTypes.Text);
    }

    public override MathInfo Execute(
        MathInfo exprInfo,
        MathBindingList bindings,
        MathContext context,
        DetailBuilder details
    )
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(
                new ErrorMessage(
                    "The RenderGraph function must have one parameter."
                )
            );
            return null;
        }

        return GraphPlot.Graph(exprInfo.Parameter(1), context.DataProvider);
    }
}
