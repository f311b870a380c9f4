/*
 * Internal TextToTokens function. It splits a text value into tokens and returns them with their
 * types inferred.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class TextToTokensFunction : FunctionBase
    {
        public TextToTokensFunction()
            :base(NamesInternal.TextToTokens)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Text);
            yield return new MathOnlyObj(NamesTypes.TokenType);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            const int textParam = 1;

            // A wrong parameter count records an error. A parameter that is not a Text node
            // instead returns null without an error.
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The TextToTokens function must have one parameter."));
                return null;
            }

            var param1Info = exprInfo.Parameter(textParam);
            if (param1Info.NameID == NamesText.Text)
            {
                var textResult = MathCommon.Tokenize(param1Info.GetText());
                // Type inference runs on the tokenized result, using the context's type comparer,
                // before it is returned.
                var resultInfo = TypeInferencer.Inference(textResult, context.TypeComparer);

                return resultInfo;
            }
            return null;
        }
    }
}
