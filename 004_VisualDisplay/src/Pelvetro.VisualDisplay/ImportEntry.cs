/*
 * Tests whether a qualified name matches an import pattern written as Namespace.Name, where *
 * matches any run of characters and ? matches any single character.
 */
using System.Text.RegularExpressions;

namespace Pelvetro.VisualDisplay
{
    public class ImportEntry
    {
        public string Namespace;
        public string Name;
		public override string ToString()
        {
            return "" + Namespace + "." + Name;
        }

        public bool Matches(string namespaceName, string name)
        {
            Wildcard wild = new Wildcard(ToString());
            Match match = wild.Match(namespaceName + "." + name);
            return match.Success;
        }
    }

    public class Wildcard : Regex
    {
        public Wildcard(string pattern) 
            : base(WildcardToRegex(pattern)) { }
        public Wildcard(string pattern, RegexOptions options) 
            : base(WildcardToRegex(pattern), options) { } 

        public static string WildcardToRegex(string pattern) 
        {
            // Escape turns * and ? into \* and \?, which are then replaced by .* and by a single
            // dot. The anchors force a whole-string match, so Math.* matches Math.Sin but not
            // MyMath.Sin.
            return "^" + Escape(pattern).
            Replace("\\*", ".*").
            Replace("\\?", ".") + "$";
        }
    }
}
