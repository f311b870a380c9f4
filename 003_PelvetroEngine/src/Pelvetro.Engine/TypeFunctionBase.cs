/*
 * Base for the type-inference test functions. Each derived function joins the TypeInferenceTest
 * group with caching turned off. The GetTermList helpers take parameter 1 as the expression and
 * build term lists from it, using either a configuration from the optional settings in parameter 2
 * or one supplied by the caller. Existing types are cleared only when every node already has one.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

internal abstract class TypeFunctionBase : FunctionBase
{
    /// <summary>
    /// Set by subclass constructors, such as GetTypeDefinitionsFunction, and read when a
    /// configuration is built from settings.
    /// </summary>
    protected TypeInferenceProcessing processing;

    protected TypeFunctionBase(int nameId)
        : base(nameId)
    {
        Group = InternalFunctionGroup.TypeInferenceTest;
        // Caching is off, so every call runs inference again.
        IsCached = false;
    }

    protected TermListV45 GetTermList(MathInfo exprInfo, ITypeComparer typeComparer)
    {
        TypeInferencerSettings settings;
        // Exactly two parameters means parameter 2 is the settings expression. With one parameter
        // the defaults are used.
        if (exprInfo.ParameterCount == 2)
        {
            settings = new TypeInferencerSettings(exprInfo.Parameter(2));
        }
        else
        {
            settings = new TypeInferencerSettings();
        }

        var config = new TypeInferenceConfig(settings.RequiredType, processing);

        // StepLimit defaults to -1. Only a positive value overrides the configuration's
        // DoneStepIndex, so 0 also leaves it unchanged.
        if (settings.StepLimit > 0)
        {
            config.Limits.DoneStepIndex = settings.StepLimit;
        }

        MathInfo expr = exprInfo.Parameter(1);

        // Types are cleared only when HasUnknownTypes finds no TypeNone anywhere, so a fully typed
        // expression is inferred afresh. If any node is TypeNone, the given types are kept.
        if (!HasUnknownTypes(expr))
        {
            expr = expr.ClearTypes();
        }

        var termList = new TermListV45(expr, typeComparer, config);

        return termList;
    }

    /// <summary>
    /// Uses the caller's configuration and ignores both parameter 2 and the processing field.
    /// </summary>
    protected TermListV45 GetTermList(MathInfo exprInfo, MathContext context, TypeInferenceConfig config)
    {
        MathInfo expr = exprInfo.Parameter(1);

        if (!HasUnknownTypes(expr))
        {
            expr = expr.ClearTypes();
        }

        return new TermListV45(expr, context.TypeComparer, config);
    }

    /// <summary>
    /// Same steps as the first GetTermList, but builds a TermListV44 with the context's type
    /// comparer.
    /// </summary>
    protected TermListV44 GetTermListOld(MathInfo exprInfo, MathContext context)
    {
        TypeInferencerSettings settings;
        if (exprInfo.ParameterCount == 2)
        {
            settings = new TypeInferencerSettings(exprInfo.Parameter(2));
        }
        else
        {
            settings = new TypeInferencerSettings();
        }

        var config = new TypeInferenceConfig(settings.RequiredType, processing);

        if (settings.StepLimit > 0)
        {
            config.Limits.DoneStepIndex = settings.StepLimit;
        }

        MathInfo expr = exprInfo.Parameter(1);

        if (!HasUnknownTypes(expr))
        {
            expr = expr.ClearTypes();
        }

        var termList = new TermListV44(expr, context.TypeComparer, config);

        return termList;
    }

    /// <summary>
    /// Depth-first search that returns true at the first node whose type is TypeNone.
    /// </summary>
    protected static bool HasUnknownTypes(MathInfo expr)
    {
        if (expr.ExpressionType.IsSameAs(Predefined.TypeNone))
        {
            return true;
        }

        foreach (MathInfo param in expr.Parameters)
        {
            if (HasUnknownTypes(param))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// No settings gives null. One setting is used bare, and several are wrapped in a PlainList.
    /// Either form is returned as Tree(head "Equality settings:", list).
    /// </summary>
    protected static MathInfo ToSymEqualitySettingList(IEnumerable<MathInfo> eqSettings, ITypeComparer typeComparer)
    {
        MathInfo list = new MathInfo(NamesCore.PlainList, eqSettings, null, Predefined.TypeVoid, typeComparer);

        if (list.ParameterCount > 0)
        {
            if (list.ParameterCount == 1)
            {
                list = list.Parameter(1);
            }

            var head = new MathInfo(
                MathCommon.NameList.RegisterName("Equality settings:", "Local"),
                null,
                null,
                Predefined.TypeObject,
                typeComparer);

            return new MathInfo(NamesCore.Tree, MathCommon.GetParameters(head, list), null, Predefined.TypeObject, typeComparer);
        }

        return null;
    }
}
