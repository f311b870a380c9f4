/*
 * Yields the WPF-layer built-in functions in a fixed order. Each enumeration creates new
 * instances, so enumerating twice produces distinct function objects rather than shared ones.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.WPF;

public static class WPFBuiltInFunctions
{
    public static IEnumerable<IInternalFunction> GetFunctions()
    {
        yield return new BuildTextFunction();
        yield return new GetTypeDefinitionFunction();
        yield return new IsInReferenceListFunction();
        yield return new RenderGraphFunction();
        yield return new RenderingNamesFunction();
        yield return new AppendFunction();
        yield return new ReplaceFunction();
        yield return new SplitFunction();
        yield return new SubstringFunction();
        yield return new TextLengthFunction();
        yield return new ConvertURLToHyperlinkFunction();
    }
}
