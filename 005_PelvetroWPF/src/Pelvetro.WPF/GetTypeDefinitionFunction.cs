/*
 * Requires exactly two arguments and passes the first to the type comparer's GetTypeDefinition,
 * along with the details builder. The value it gets back is returned unchanged, null included. A
 * wrong argument count reports an error and returns null.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.WPF;

class GetTypeDefinitionFunction : FunctionBase
{
    public GetTypeDefinitionFunction()
        : base(NamesInternal.GetTypeDefinition) { }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Object);
        yield return new MathOnlyObj(NamesTypes.Declaration);
        yield return new MathOnlyObj(NamesTypes.TypeDefinition);
    }

    public override MathInfo Execute(
        MathInfo exprInfo,
        MathBindingList bindings,
        MathContext context,
        DetailBuilder details
    )
    {
        if (exprInfo.ParameterCount != 2)
        {
            context.AddError(
                new ErrorMessage(
                    "The GetTypeDefinition function must have two parameters."
                )
            );
            return null;
        }

        MathInfo param = exprInfo.Parameter(1);

        MathInfo result = context.TypeComparer.GetTypeDefinition(
            param,
            details
        );

        return result;
    }
}
