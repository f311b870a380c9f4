#nullable disable
using System.Collections.Generic;
using Sym.Core;
using Sym.Symbols;

namespace Pelvetro.Engine;

public static class TestFunctions
{
    public static IEnumerable<IPredefinedFunction> GetFunctions()
    {
        yield break;
    }
}
