/*
 * Test functions that convert an expression to and from its unique form, in which repeated leaf
 * terms are wrapped with the hidden Unique name and a counter. They rename that hidden name to
 * NamesTest.Unique and back, so the wrapped form can be written and read in tests.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

public static class RenderingTestFunctions
{
    /// <summary>
    /// Each enumeration constructs new instances of both functions.
    /// </summary>
    public static IEnumerable<IInternalFunction> GetFunctions()
    {
        yield return new ConvertToUniqueExpr();
        yield return new ConvertFromUniqueExpr();
    }
}

/// <summary>
/// Converts the argument with UniqueExpr.ConvertToUniqueExpr and then exposes the hidden wrapper
/// name as NamesTest.Unique.
/// </summary>
internal class ConvertToUniqueExpr : TypeFunctionBase
{
    public ConvertToUniqueExpr()
        : base(MathCommon.NameList.RegisterName("ConvertToUniqueExpr", "Test"))
    {
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(new ErrorMessage("The ConvertToUniqueExpr function must have one parameter."));
            return null;
        }

        MathInfo result = UniqueExpr.ConvertToUniqueExpr(exprInfo.Parameter(1), context.TypeComparer);
        // If Rename returns null, the unrenamed result is kept.
        MathInfo result2 = result.Rename(UniqueExpr.RE_HiddenUniqueID, NamesTest.Unique);
        if (result2 != null)
        {
            result = result2;
        }

        return result;
    }
}

/// <summary>
/// Reverses ConvertToUniqueExpr: renames NamesTest.Unique back to the hidden name so that
/// UniqueExpr.ConvertFromUniqueExpr can recognise and unwrap the wrappers.
/// </summary>
internal class ConvertFromUniqueExpr : TypeFunctionBase
{
    public ConvertFromUniqueExpr()
        : base(MathCommon.NameList.RegisterName("ConvertFromUniqueExpr", "Test"))
    {
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(new ErrorMessage("The ConvertFromUniqueExpr function must have one parameter."));
            return null;
        }

        MathInfo input = exprInfo.Parameter(1);

        // The rename must come first, because ConvertFromUniqueExpr matches only the hidden name.
        // A null from Rename leaves the input as it was.
        MathInfo result = input.Rename(NamesTest.Unique, UniqueExpr.RE_HiddenUniqueID);
        if (result != null)
        {
            input = result;
        }

        MathInfo result2 = UniqueExpr.ConvertFromUniqueExpr(input);

        return result2;
    }
}
