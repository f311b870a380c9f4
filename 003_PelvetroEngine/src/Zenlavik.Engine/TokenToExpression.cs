/*
 * Internal TokenToExpression function. It turns a single token holding text into either a name
 * expression or a number expression, with its type inferred.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class TokenToExpression : FunctionBase
    {
        public TokenToExpression()
            :base(NamesInternal.TokenToExpression)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.TokenType);
            yield return new MathOnlyObj(NamesTypes.Object);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            const int partParam = 1;

            // A wrong parameter count records an error. Any other input that is not Token(Text)
            // returns null without an error.
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The TokenToExpression function must have one parameter."));
                return null;
            }

            var param1Info = exprInfo.Parameter(partParam);
            if (param1Info.NameID == NamesText.Token && param1Info.ParameterCount == 1)
            {
                var tokenTextInfo = param1Info.Parameter(1);
                if (tokenTextInfo.NameID == NamesText.Text)
                {
                    var tokenText = tokenTextInfo.GetText();
                    var validationInfo = new SymNameNumberValidation(tokenText);
                    // Names are tried before numbers, so text that is valid as both becomes a
                    // name. Text valid as neither returns null.
                    if (validationInfo.ValidName)
                    {
                        // The token text is registered as a name in the Local group, and the
                        // result is a bare expression carrying that name ID.
                        var nameInfo = new MathOnlyObj(MathCommon.NameList.RegisterName(tokenText, "Local"));
                        var resultInfo = TypeInferencer.Inference(nameInfo, context.TypeComparer);
                        return resultInfo;
                    }
                    else if (validationInfo.ValidNumber)
                    {
                        var numberInfo = MathCommon.NewNumber(tokenText);
                        var resultInfo = TypeInferencer.Inference(numberInfo, context.TypeComparer);
                        return resultInfo;
                    }
                }
            }
            return null;
        }
    }
}
