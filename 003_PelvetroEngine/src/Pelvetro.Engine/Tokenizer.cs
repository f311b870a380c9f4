using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Pelvetro.Engine
{
    /// <summary>
    /// A piece of text found by the Tokenizer: its type (EOL, Tab, Whitespace, Word, Number, Symbol) and its text.
    /// </summary>
    public class Token
    {
        public string TokenType { get; private set; }
        public string Value { get; private set; }

        public Token(string tokenType, string value)
        {
            TokenType = tokenType;
            Value = value;
        }

        public override string ToString()
        {
            return $"{TokenType}: \"{Value}\"";
        }
    }

    /// <summary>
    /// Splits text into tokens (used to turn text into Text.TokenList expressions).
    /// Each "\r" and "\n" is its own EOL token and each tab a Tab token, so the text can be rebuilt from the tokens.
    /// </summary>
    public class Tokenizer
    {
        private static readonly (string TokenType, string Pattern)[] defaultPatterns =
        {
            ("EOL", @"\r|\n"),
            ("Tab", @"\t"),
            ("Whitespace", @"[^\S\r\n\t]+"),
            ("Number", @"\d+(\.\d+)?"),
            ("Word", @"\w+"),
            ("Symbol", @"."),
        };

        private readonly Regex tokenRegex;
        private readonly string[] tokenTypes;

        /// <param name="tokenPatterns">Token type names and their regular expressions, tried in order; null for the default tokens.</param>
        public Tokenizer(IEnumerable<KeyValuePair<string, string>> tokenPatterns = null)
        {
            var patterns = tokenPatterns?.Select(p => (p.Key, p.Value)).ToArray() ?? defaultPatterns;
            tokenTypes = patterns.Select(p => p.Item1).ToArray();
            tokenRegex = new Regex(string.Join("|", patterns.Select((p, i) => $"(?<t{i}>{p.Item2})")), RegexOptions.Singleline);
        }

        public IEnumerable<Token> Process(string text)
        {
            foreach (Match match in tokenRegex.Matches(text))
            {
                for (int i = 0; i < tokenTypes.Length; i++)
                {
                    if (match.Groups["t" + i].Success)
                    {
                        yield return new Token(tokenTypes[i], match.Value);
                        break;
                    }
                }
            }
        }
    }
}
