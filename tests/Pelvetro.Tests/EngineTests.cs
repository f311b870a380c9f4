using System.Xml.Linq;

namespace Pelvetro.Tests;

// The engine (003_PelvetroEngine): type inference of expressions over the objects a build made known, their XML
// form, the text functions.
public class EngineTests
{
    private readonly TestDocument document = new();
    private readonly ITypeComparer typeComparer;
    private readonly int x, t, isPositive;

    public EngineTests()
    {
        var names = MathCommon.NameList;
        x = names.RegisterName("x", "Test");
        t = names.RegisterName("t", "Test");
        isPositive = names.RegisterName("IsPositive", "Test");
        document.Declare(x, null, NamesTypes.Integer);
        document.Declare(t, null, NamesTypes.Text);
        document.Declare(isPositive, null, NamesTypes.Integer, NamesTypes.Bool);
        document.Declare(NamesInternal.TextToTokens, null, NamesTypes.Text, NamesTypes.TokenType);   // as the libraries declare them
        document.Declare(NamesInternal.TokensToText, null, NamesTypes.TokenType, NamesTypes.Text);
        document.Declare(NamesInternal.Replace, null, NamesTypes.Text, NamesTypes.Text, NamesTypes.Text, NamesTypes.Text);
        document.Build();
        typeComparer = document.TypeComparer;
    }

    private static MathOnlyObj Call(int functionId, MathOnlyObj argument) => new(functionId) { argument };

    [Fact]
    public void TypeInferenceTypesACallByItsDefinitionAndMarksAnArgumentOfTheWrongType()
    {
        MathInfo typed = TypeInferencer.Inference(Call(isPositive, new MathOnlyObj(x)), typeComparer);
        MathInfo wrong = TypeInferencer.Inference(Call(isPositive, new MathOnlyObj(t)), typeComparer);

        Assert.Equal(NamesTypes.Bool, typed.ExpressionType.NameID);
        Assert.Equal(NamesTypes.Integer, typed.Parameter(1).ExpressionType.NameID);
        Assert.Equal(0, typed.CountTypeErrors());
        Assert.Equal(1, wrong.CountTypeErrors());
        Assert.NotNull(wrong.Parameter(1).TypeErrorMsg);
    }

    // the evaluator's Pochhammer symbol (x)k of integers is the falling factorial x(x-1)...(x-k+1); with k above x it has no value
    [Fact]
    public void PochhammerSymbolEvaluatesToTheFallingFactorial()
    {
        int pochhammer = MathCommon.NameList.RegisterName("PochhammerSymbol", "Math");
        EvalResult Pochhammer(int x, int k) => Evaluator.EvaluateExpression(new MathInfo(pochhammer,
            [MathCommon.NewNumber(x, typeComparer), MathCommon.NewNumber(k, typeComparer)], null, Predefined.TypeInteger, typeComparer), typeComparer);

        Assert.Equal((EvaluateStatus.Numeric, 20d), (Pochhammer(5, 2).Status, Pochhammer(5, 2).Value));
        Assert.Equal(EvaluateStatus.None, Pochhammer(2, 5).Status);
    }

    // the document's numbering asks AutoNumber for each numbered paragraph in turn; a group level of 0 answers 1 and
    // leaves the group's count where it was
    [Fact]
    public void AutoNumberingGoesOnPastAParagraphOfLevelZero()
    {
        var numbering = new AutoNumber();
        MathOnlyObj Numbered(int level) => new(NamesRegions.NumberedFormat)
            { new MathOnlyObj(NamesRegions.AutoNumberGroup) { MathCommon.NewText("Figures"), MathCommon.NewNumber(level) }, MathCommon.NewText("Style") };

        Assert.Equal([1, 1, 2], new[] { 1, 0, 1 }.Select(level => MathCommon.GetReal(numbering.Update(Numbered(level)))));
    }

    [Fact]
    public void ExpressionListsReadBackFromTheXmlTheyAreSavedIn()
    {
        XMLHelper.AddObjectLookup(new RegisteredTypeList());   // as the main window does at start
        var saved = new List<MathOnlyObj> { Call(isPositive, new MathOnlyObj(x)), MathCommon.NewNumber(2.5), MathCommon.NewText("two words"), MathCommon.NewText("𝑥≤𝑦") };

        XElement xml = XMLHelper.SerializeList(saved);
        List<MathOnlyObj> loaded = XMLHelper.DeserializeList<MathOnlyObj>(XElement.Parse(xml.ToString()));

        Assert.Equal(saved.Count, loaded.Count);
        Assert.All(saved.Zip(loaded), pair => Assert.True(pair.First.IsSameAs(pair.Second), pair.First.ToString()));
        Assert.Equal(2.5, MathCommon.GetReal(loaded[1]));
        Assert.Equal("two words", loaded[2].Properties.GetText());
    }

    // TextToTokens and TokensToText, the built-in functions that a library's text handling calls, evaluated as an
    // expression is (ExprBuilder, as DocumentController asks for the default declarations)
    [Fact]
    public void TextSplitIntoTokensJoinsBackToTheSameText()
    {
        const string text = "ab  12, x.y";
        var context = new MathContext(document, typeComparer);
        var expr = new MathOnlyObj(NamesInternal.TokensToText) { new MathOnlyObj(NamesInternal.TextToTokens) { MathCommon.NewText(text) } };

        MathInfo result = context.Builder.Build(TypeInferencer.Inference(expr, typeComparer), null, context);

        Assert.False(context.HasError, context.Error?.Text);
        Assert.Equal(text, result.GetText());
    }

    // Replace, a text function of the WPF part that MainWindow registers at start, asked to replace an empty text: the
    // error reaches the document's error list (which the test document answers by throwing it)
    [Fact]
    public void ReplacingAnEmptyTextIsReportedAsAnError()
    {
        lock (MathCommon.BuiltInFunctions)
            if (MathCommon.BuiltInFunctions.GetBuiltInFunction(NamesInternal.Replace) is null)
                MathCommon.BuiltInFunctions.Add(new Pelvetro.WPF.ReplaceFunction());
        var context = new MathContext(document, typeComparer);
        var expr = new MathOnlyObj(NamesInternal.Replace) { MathCommon.NewText("abc"), MathCommon.NewText(""), MathCommon.NewText("x") };

        var reported = Assert.Throws<InvalidOperationException>(() => context.Builder.Build(TypeInferencer.Inference(expr, typeComparer), null, context));
        Assert.Contains("Replace", reported.Message);
    }
}
