namespace Pelvetro.Tests;

// The engine side of the find/replace pane and of the execution details switch, run as the program joins them
// (DocumentController is their host there).
public class FindReplaceAndExecutionDetailsTests
{
    private static MathOnlyObj Name(string name) => new(MathCommon.NameList.RegisterName(name, "Test"));

    private static MathOnlyObj Pair(MathOnlyObj first, MathOnlyObj second) => new(NamesCode.List) { first, second };

    [Fact]
    public void ReplaceModeFindsTheExpressionAndBuildsItsReplacement()
    {
        var engine = new TestDocument();
        int u = MathCommon.NameList.RegisterName("U", "Variables");
        engine.Declare(NamesCode.Assert, null, NamesTypes.PatternMatch, u, u);   // as the libraries declare it
        engine.Build();
        MathOnlyObj a = Name("a"), b = Name("b"), c = Name("c"), d = Name("d");
        // Only the first pair holds a, so exactly one item is found.
        engine.AddExpression(Pair(a, c));
        engine.AddExpression(Pair(b, c));

        var processor = new FindAndReplaceProcessor(FindType.Exact, FindIncludeType.All, FindReplaceMode.Replace, engine, new Canceler());
        List<FindItem> found = processor.Find(a, d).ToList();

        FindItem item = Assert.Single(found);
        Assert.Single(item.Results);
        // Replacing a by d in (a, c) gives (d, c), with the rest of the pair kept.
        Assert.True(item.ReplaceExpression.IsSameAs(Pair(d, c)), item.ReplaceExpression.ToString());
    }

    // with details off, the same run is the build's test (BuildJobTests), which also checks the result and finds no details
    [Fact]
    public void MathContextRecordsDetailsWhenTheyAreOn()
    {
        // The document is typed as after a build, as in BuildJobTests.
        var engine = new TestDocument(built: true);
        int function = MathCommon.NameList.RegisterName("Five", "Test");
        var five = new ObjectFunction(function);
        five.Add(MathCommon.NewNumber(5));
        engine.Declare(function, five, NamesTypes.Integer);
        engine.Build();

        var on = new MathContext(null, engine, engine.TypeComparer, ExecDetailStatus.DetailsOn);
        on.ExecuteFunction(function, MathCommon.NewMatchParametersExpr([], engine.TypeComparer));

        // With DetailsOn, the run leaves a details tree with a root.
        Assert.NotNull(on.Details?.Root);
    }
}
