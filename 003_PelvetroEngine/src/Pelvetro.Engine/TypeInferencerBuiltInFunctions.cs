/*
 * Registers five built-in functions for type inference and type evaluation; each checks its
 * argument count, adds an error and returns null on a mismatch, and otherwise hands the work to an
 * engine routine. TypeInference and TypeInference1 prepare a declaration argument and pick a type
 * comparer before running TypeInferencer.Inference. EvaluateType and EvaluateUnionIntersection
 * forward their single argument, and TypeErrorCount counts type errors. Each GetTypes sequence
 * holds one more entry than the parameter count its Execute accepts.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine;

/// <summary>
/// Class for handling the type inference build-in functions.
/// </summary>
public static class TypeInferencerBuiltInFunctions
{
    /// <summary>
    /// Gets the type inferencer functions.
    /// </summary>
    public static IEnumerable<IInternalFunction> GetFunctions()
    {
        // The method is an iterator, so each enumeration constructs new function instances.
        yield return new TypeInferenceFunction();
        yield return new TypeInference1Function();
        yield return new TypeErrorCountFunction();
        yield return new EvaluateTypeFunction();
        yield return new EvaluateUnionIntersectionFunction();
    }
}

internal class TypeInferenceFunction
    : FunctionBase
{
    public TypeInferenceFunction() : base(NamesInternal.TypeInference) { }

    /// <summary>
    /// Three types for a two-parameter function: the same registered U name opens and closes the
    /// sequence, so the first argument and the result share one type variable while the second
    /// argument is a declaration.
    /// </summary>
    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        int n2 = MathCommon.NameList.RegisterName("U", "Variables");
        yield return new MathOnlyObj(n2);
        yield return new MathOnlyObj(NamesTypes.Declaration);
        yield return new MathOnlyObj(n2);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 2)
        {
            context.AddError(new ErrorMessage("The TypeInference function must have two parameters."));
            return null;
        }

        // Parameter numbering is one-based: the first argument is the expression to infer and the
        // second is the declaration used to choose the type comparer.
        MathOnlyObj mathOnly = new MathOnlyObj(exprInfo.Parameter(1));
        MathOnlyObj info = new MathOnlyObj(exprInfo.Parameter(2));

        // Both clears act on the MathOnlyObj built from the declaration argument, before it is
        // used to select a comparer.
        info.ClearSettingProperties();

        // Condition the types being tested
        info.ClearHighlight();

        MathInfo dataType = Predefined.TypeObject;

        ITypeComparer typeComparer;
        // A declaration named None falls back to the context's comparer; any other name asks the
        // data provider for a comparer built from that declaration.
        if (info.NameID == NamesCore.None)
        {
            typeComparer = context.TypeComparer;
        }
        else
        {
            typeComparer = context.DataProvider.GetTypeComparer(info);
        }

        // The target data type is always the predefined object type here, with all inference
        // processing enabled.
        TypeInferenceConfig inferenceConfig = new TypeInferenceConfig(dataType, TypeInferenceProcessing.All);
        MathInfo result = TypeInferencer.Inference(mathOnly, typeComparer, inferenceConfig);
        return result;
    }
}

internal class TypeInference1Function
    : FunctionBase
{
    public TypeInference1Function() : base(NamesInternal.TypeInference1) { }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        int n2 = MathCommon.NameList.RegisterName("U", "Variables");
        yield return new MathOnlyObj(n2);
        yield return new MathOnlyObj(NamesTypes.Type);
        yield return new MathOnlyObj(NamesTypes.Declaration);
        yield return new MathOnlyObj(n2);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 3)
        {
            context.AddError(new ErrorMessage("The TypeInference1 function must have three parameters."));
            return null;
        }

        MathOnlyObj mathOnly = new MathOnlyObj(exprInfo.Parameter(1));
        // Unlike TypeInference, the target data type comes from the second argument, and the
        // comparer is always taken from the data provider, with no fallback for a None
        // declaration.
        MathInfo dataType = exprInfo.Parameter(2);
        MathOnlyObj info = new MathOnlyObj(exprInfo.Parameter(3));

        info.ClearSettingProperties();

        // Condition the types being tested
        info.ClearHighlight();

        ITypeComparer typeComparer = context.DataProvider.GetTypeComparer(info);

        TypeInferenceConfig inferenceConfig = new TypeInferenceConfig(dataType, TypeInferenceProcessing.All);
        MathInfo result = TypeInferencer.Inference(mathOnly, typeComparer, inferenceConfig);
        return result;
    }
}

internal class EvaluateTypeFunction
    : FunctionBase
{
    public EvaluateTypeFunction() : base(NamesSym.EvaluateType) { }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        int n2 = MathCommon.NameList.RegisterName("U", "Variables");
        yield return new MathOnlyObj(n2);
        yield return new MathOnlyObj(n2);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(new ErrorMessage("The EvaluateType function must have one parameter."));
            return null;
        }

        return EvaluateType.Evaluate(exprInfo.Parameter(1), context, details);
    }
}

internal class EvaluateUnionIntersectionFunction
    : FunctionBase
{
    public EvaluateUnionIntersectionFunction() : base(NamesCore.EvaluateUnionIntersection) { }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Type);
        yield return new MathOnlyObj(NamesTypes.Type);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(new ErrorMessage("The EvaluateUnionIntersection function must have one parameter."));
            return null;
        }

        // Only the argument and the context's comparer are passed; the third argument is null.
        return EvaluateUnionIntersection.Evaluate(exprInfo.Parameter(1), context.TypeComparer, null);
    }
}

internal class TypeErrorCountFunction
    : FunctionBase
{
    /// <summary>
    /// The name is registered under the Internal group when the function is constructed.
    /// </summary>
    public TypeErrorCountFunction() : base(MathCommon.NameList.RegisterName("TypeErrorCount", "Internal")) { }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Object);
        yield return new MathOnlyObj(NamesTypes.Integer);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(new ErrorMessage("The TypeErrorCount function must have one parameter."));
            return null;
        }

        // A count is produced only when the expression's name is MatchParameters; any other name
        // returns null without adding an error, unlike the parameter-count check above.
        if (exprInfo.NameID == NamesCode.MatchParameters)
        {
            return MathCommon.NewNumber(exprInfo.Parameter(1).CountTypeErrors(), context.TypeComparer);
        }

        return null;
    }
}
