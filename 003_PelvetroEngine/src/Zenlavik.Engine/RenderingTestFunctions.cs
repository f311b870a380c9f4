/*
 * Supplies the two test functions that convert expressions to and from numbered unique form.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public static class RenderingTestFunctions
    {
        public static IEnumerable<IInternalFunction> GetFunctions()
        {
            yield return new ConvertToUniqueExpr();
            yield return new ConvertFromUniqueExpr();
        }
    }
}
