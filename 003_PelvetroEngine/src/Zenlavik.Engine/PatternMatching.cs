using System.Collections.Generic;

namespace Zenlavik.Engine
{
    /// <summary>
    /// Internal matcher that yields zero or more binding lists from the parent bindings, a context
    /// and a detail builder.
    /// </summary>
    internal interface IPatternMatcher
    {
        IEnumerable<MathBindingList> MatchList(MathBindingList parentBindings, MathContext context, DetailBuilder details);
    }
}
