/*
 * Yields the single UI test function as this module's built-in set.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.WPF;

public static class UITestingBuiltInFunctions
{
    public static IEnumerable<IInternalFunction> GetFunctions()
    {
        yield return new UITestFunction();
    }
}
