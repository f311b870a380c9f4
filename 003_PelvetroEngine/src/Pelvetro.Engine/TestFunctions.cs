/*
 * Registry of test functions that yields an empty sequence.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

public static class TestFunctions
{
    public static IEnumerable<IInternalFunction> GetFunctions()
    {
        yield break;
    }
}
