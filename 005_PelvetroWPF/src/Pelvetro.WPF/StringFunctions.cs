/*
 * Implements text functions for the expression engine: joining, replacing, splitting, slicing and
 * measuring text values. Each class passes its function name to FunctionBase, yields its signature
 * from GetTypes, and does its work in Execute. Execute checks the parameter count first and, on a
 * wrong count, records an error on the context and returns null. Otherwise it reads the
 * parameters' text or numbers and builds a new text, list or number object; most paths pass that
 * object through TypeInferencer.Inference with the context's type comparer. Append and Substring
 * copy formatting properties from their source text onto the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using HtmlAgilityPack;
using Pelvetro.Engine;

namespace Pelvetro.WPF;

class AppendFunction : FunctionBase
{
    public AppendFunction() :
        base(NamesInternal.Append)
    {
    }
    /// <summary>
    /// Yields one entry per parameter and then one for the result, so three entries match the two
    /// parameters Execute requires.
    /// </summary>
    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        // Both parameter entries use the same registered "U" id, so they share one type variable
        // rather than being fixed to Text.
        int varId = MathCommon.NameList.RegisterName("U", "Variables");
        yield return new MathOnlyObj(varId);  // VL Type Variable
        yield return new MathOnlyObj(varId);  // VL Type Variable
        yield return new MathOnlyObj(NamesTypes.Text);
    }
    public override MathInfo Execute(
        MathInfo exprInfo,
        MathBindingList bindings,
        MathContext context,
        DetailBuilder details
    )
    {
        if (exprInfo.ParameterCount != 2)
        {
            context.AddError(
                new ErrorMessage("The Append function must have two parameters.")
            );
            return null;
        }
        string part1 = GetText(exprInfo.Parameter(1));
        string part2 = GetText(exprInfo.Parameter(2));
        // Only Text and Num parameters produce a string; any other kind makes GetText return null,
        // and the call then returns null without adding an error.
        if (part1!=null && part2!=null)
        {
            MathOnlyObj newText = MathCommon.NewText(part1 + part2);
            // The highlight position is the length of the first part, which is where the second
            // part begins: "ab" joined with "cd" gives "abcd" with position 2.
            newText.SetHighlightProperty(part1.Length);
            // Only the first parameter's formatting is carried over, as CloneMe copies; any
            // formatting on the second parameter is dropped.
            newText.Properties.AddRange(
                exprInfo.Parameter(1).GetProperties(PropertyType.Formatting).Select(property => property.CloneMe())
            );
            return TypeInferencer.Inference(newText, context.TypeComparer);
        }
        return null;
    }

    private string GetText(MathInfo expr)
    {
        if (expr.NameID==NamesText.Text)
        {
            return expr.GetText();
        }
        if (expr.NameID == NamesMath.Num)
        {
            // A number joins by its ValueString, so appending a number uses that string form.
            return expr.GetValue().ValueString;
        }
        return null;
    }
}

class ReplaceFunction : FunctionBase
{
    public ReplaceFunction() :
        base(NamesInternal.Replace)
    {
    }
    /// <summary>
    /// Three Text parameters followed by a Text result.
    /// </summary>
    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Text);
        yield return new MathOnlyObj(NamesTypes.Text);
        yield return new MathOnlyObj(NamesTypes.Text);
        yield return new MathOnlyObj(NamesTypes.Text);

    }
    public override MathInfo Execute(
        MathInfo exprInfo,
        MathBindingList bindings,
        MathContext context,
        DetailBuilder details
    )
    {
        if (exprInfo.ParameterCount != 3)
        {
            context.AddError(
                new ErrorMessage(
                    "The Replace function must have three parameters."
                )
            );
            return null;
        }
        MathInfo result = null;
        MathInfo expr = exprInfo.Parameter(1);
        MathInfo what = exprInfo.Parameter(2);
        MathInfo with = exprInfo.Parameter(3);
        if (expr.NameID==NamesText.Text && what.NameID==NamesText.Text && with.NameID==NamesText.Text)
        {
            string exprStr = new MathOnlyObj(expr).Properties.GetText();
            string whatStr = new MathOnlyObj(what).Properties.GetText();
            string withStr = new MathOnlyObj(with).Properties.GetText();
            // An empty search string is rejected here because string.Replace throws on an empty
            // old value.
            if (string.IsNullOrEmpty(whatStr))
            {
                context.AddError(new ErrorMessage("The text to be replaced by the Replace function must not be empty"));
                return null;
            }
            // Every occurrence is replaced, for example "a-b-c" with "-" replaced by "+" gives
            // "a+b+c"; the result is new plain text with no formatting from the input.
            result = TypeInferencer.Inference(MathCommon.NewText(exprStr.Replace(whatStr, withStr)), context.TypeComparer);
        }
        else
        {
            context.AddError(new ErrorMessage("The three parameters of the Replace function must all be Text objects"));
        }
        return result;
    }
}

class SplitFunction : FunctionBase
{
    public SplitFunction() :
        base(NamesInternal.Split)
    {
    }
    /// <summary>
    /// Two Text parameters followed by the result entry.
    /// </summary>
    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Text);  
        yield return new MathOnlyObj(NamesTypes.Text);  
        yield return new MathOnlyObj(NamesTypes.Text);  
    }
    public override MathInfo Execute(
        MathInfo exprInfo,
        MathBindingList bindings,
        MathContext context,
        DetailBuilder details
    )
    {
        if (exprInfo.ParameterCount != 2)
        {
            context.AddError(
                new ErrorMessage("The Split function must have two parameters.")
            );
            return null;
        }
        MathInfo result = null;
        MathInfo expr = exprInfo.Parameter(1);
        MathInfo what = exprInfo.Parameter(2);
        if (expr.NameID == NamesText.Text && what.NameID == NamesText.Text)
        {
            string exprStr = new MathOnlyObj(expr).Properties.GetText();
            string whatStr = new MathOnlyObj(what).Properties.GetText();
            MathOnlyObj list = new MathOnlyObj(NamesCode.List);
            // StringSplitOptions.None keeps empty pieces, so "a,,b" split on "," gives the three
            // items "a", "" and "b" in the list.
            foreach (string text in exprStr.Split(new[] { whatStr }, StringSplitOptions.None))
            {
                list.Add(MathCommon.NewText(text));
            }
            result = TypeInferencer.Inference(list, context.TypeComparer);
        }
        else
        {
            context.AddError(new ErrorMessage("The two parameters of the Split function must both be Text objects"));
        }
        return result;
    }
}

class SubstringFunction : FunctionBase
{
    public SubstringFunction() :
        base(NamesInternal.Substring)
    {
    }
    /// <summary>
    /// Text, start index and length, then the Text result.
    /// </summary>
    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Text);
        yield return new MathOnlyObj(NamesTypes.Integer);
        yield return new MathOnlyObj(NamesTypes.Integer);
        yield return new MathOnlyObj(NamesTypes.Text);
    }
    public override MathInfo Execute(
        MathInfo exprInfo,
        MathBindingList bindings,
        MathContext context,
        DetailBuilder details
    )
    {
        if (exprInfo.ParameterCount != 3)
        {
            context.AddError(
                new ErrorMessage("The Substring function must have three parameters.")
            );
            return null;
        }
        MathInfo result = null;
        MathInfo expr = exprInfo.Parameter(1);
        int part1;
        int part2;
        // If either number is not a Num with a value, the whole call returns null without
        // recording an error.
        if (expr.NameID == NamesText.Text &&
            GetNumber(exprInfo.Parameter(2), out part1) &&
            GetNumber(exprInfo.Parameter(3), out part2))
        {
            string exprStr = new MathOnlyObj(expr).Properties.GetText();
            // The range must sit inside the text: for "hello", start 1 and length 3 give "ell",
            // while start 4 and length 2 fail since 6 exceeds 5, and the call returns null with no
            // error.
            if (exprStr != null && exprStr.Length >= part1 && part1 >= 0 &&
                exprStr.Length >= part1 + part2 && part2>=0)
            {
                MathOnlyObj style = new MathOnlyObj(NamesText.Text);
                // Formatting is copied only for a non-empty slice; a zero length gives plain empty
                // text.
                if (part2 > 0)
                {
                    style.Properties.AddRange(
                        expr.GetProperties(PropertyType.Formatting)
                            .Select(property => property.CloneMe())
                    );
                }
                string text = exprStr.Substring(part1, part2);
                style.Properties.SetText(text);
                result = TypeInferencer.Inference(style,context.TypeComparer);
            }
            
        }
        return result;
    }

    private static bool GetNumber(MathInfo parameter, out int number)
    {
        number = 0;
        if (parameter.NameID==NamesMath.Num && parameter.Value!=null)
        {
            // The value is forced to int by an explicit cast.
            number = (int)parameter.Value.Value;
            return true;
        }
        return false;
    }
}

class TextLengthFunction : FunctionBase
{
    public TextLengthFunction() :
        base(NamesInternal.TextLength)
    {
    }
    /// <summary>
    /// Any object as the parameter, with an Integer result.
    /// </summary>
    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Object);
        yield return new MathOnlyObj(NamesTypes.Integer);
    }
    public override MathInfo Execute(
        MathInfo exprInfo,
        MathBindingList bindings,
        MathContext context,
        DetailBuilder details
    )
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(
                new ErrorMessage("The TextLength function must have one parameter.")
            );
            return null;
        }
        MathInfo expr = exprInfo.Parameter(1);
        // Only Text parameters are measured; any other kind of object falls through to the final
        // return of 1.
        if (expr.NameID == NamesText.Text)
        {
            if (expr.Properties!=null)
            {
                // The length comes from the first TextProperty found; a text whose properties
                // contain none also falls through and yields 1.
                foreach (IProperty property in expr.Properties)
                {
                    if (property is TextProperty textProperty)
                    {
                        return MathCommon.NewNumber(textProperty.Text.Length,context.TypeComparer);
                    }
                }
            }
            else
            {
                // A text with no property collection at all counts as length 0.
                return MathCommon.NewNumber(0, context.TypeComparer);
            }
        }
        return MathCommon.NewNumber(1, context.TypeComparer);
    }
}
