/*
 * Type-inference test function. It accepts the expression to analyse plus an optional settings
 * expression, and when the rebuilt expression is headed by MatchParameters it returns the tree of
 * inferred type definitions for each of its terms. Any other head gives null.
 */
#nullable disable

namespace Pelvetro.Engine;

internal class GetTypeDefinitionsFunction : GetTypeDefinitionsBase
{
    public GetTypeDefinitionsFunction()
        : base(NamesCore.GetTypeDefinitions)
    {
        // processing must be set here because GetTermList reads it to build the inference
        // configuration.
        processing = TypeInferenceProcessing.TypeDefinitions;
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
        {
            context.AddError(new ErrorMessage("The GetTypeDefinitions function must have one or two parameters."));
            return null;
        }

        // Rewraps exprInfo through MathOnlyObj with the context's type comparer before its head
        // name is tested.
        exprInfo = new MathInfo(new MathOnlyObj(exprInfo), context.TypeComparer);

        if (exprInfo.NameID == NamesCode.MatchParameters)
        {
            // GetTermList reads parameter 1 as the expression and parameter 2, when present, as
            // settings.
            TermListV45 terms = GetTermList(exprInfo, context.TypeComparer);
            return BuildTermTypeDefinitions(terms.Expr, terms, context.TypeComparer);
        }
        return null;
    }
}
