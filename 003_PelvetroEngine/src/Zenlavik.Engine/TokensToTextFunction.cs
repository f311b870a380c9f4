/*
 * Internal TokensToText function. It turns a token list back into text with one text item per
 * line, or a single token into one text node. GetTokenText reads the text of a Token(Text) node,
 * and GetTokenLines groups a list's tokens into lines, splitting at carriage-return tokens.
 */
using System.Collections.Generic;
using System.Text;

namespace Zenlavik.Engine
{
    internal class TokensToTextFunction : FunctionBase
    {
        public TokensToTextFunction()
            :base(NamesInternal.TokensToText)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.TokenType);
            yield return new MathOnlyObj(NamesTypes.Text);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            const int tokenParam = 1;

            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The TokensToText function must have one parameter."));
                return null;
            }

            var param1Info = exprInfo.Parameter(tokenParam);

            // An empty token list does not take this branch. It falls to the single-token case,
            // where GetTokenText gives null and the function returns null.
            if (param1Info.NameID == NamesText.TokenList && param1Info.ParameterCount > 0)
            {
                var resultList = new MathOnlyObj(NamesText.TextContentList);
                foreach (var resultItem in GetTokenLines(param1Info))
                {
                    resultList.Add(resultItem);
                }
                if (resultList.ParameterCount == 1)             // If there is only one line
                {
                    resultList = resultList.Parameter(1);       // Then get rid of the outter list
                }
                var resultInfo = TypeInferencer.Inference(resultList, context.TypeComparer);
                return resultInfo;
            }
            else
            {
                // Here the parameter is treated as a single token. Its text is wrapped in a new
                // Text node, which is type-inferred and returned.
                var tokenStr = GetTokenText(param1Info);
                if (tokenStr != null)
                {
                    var textNode = new MathOnlyObj(NamesText.Text);
                    textNode.Properties.SetText(tokenStr);
                    var resultInfo = TypeInferencer.Inference(textNode, context.TypeComparer);
                    return resultInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the text inside a Token(Text) node and null for anything else. This lets
        /// GetTokenLines tell text tokens apart from line breaks and other tokens.
        /// </summary>
        private string GetTokenText(MathInfo exprInfo)
        {
            if (exprInfo.NameID == NamesText.Token && exprInfo.ParameterCount == 1)
            {
                var param1Info = exprInfo.Parameter(1);
                if (param1Info.NameID == NamesText.Text)
                {
                    return param1Info.GetText();
                }
            }
            return null;
        }

        private IEnumerable<MathOnlyObj> GetTokenLines(MathInfo exprInfo)
        {
            var lineEnd = false;
            var lineText = new StringBuilder();
            // Text tokens are appended to the current line, and a TokenCR closes it even when the
            // line is empty, so two breaks in a row give an empty line. Tokens of any other kind
            // are skipped. Example: [a, b, CR, c] yields ab, then c.
            foreach (var tokenInfo in exprInfo)
            {
                var tokenStr = GetTokenText(tokenInfo);
                if (tokenStr != null)
                {
                    lineText.Append(tokenStr);
                }
                else if (tokenInfo.NameID == NamesText.TokenCR)
                {
                    lineEnd = true;
                }
                if (lineEnd)
                {
                    lineEnd = false;
                    yield return MathCommon.NewText(lineText.ToString());
                    lineText.Clear();
                }
            }
            // Text left after the last break forms a final line, but a list ending in a break adds
            // no empty line. For example, [a, CR] yields only a, which the caller then unwraps to
            // a single text.
            if (lineText.Length > 0)
                yield return MathCommon.NewText(lineText.ToString());

        }
    }
}
