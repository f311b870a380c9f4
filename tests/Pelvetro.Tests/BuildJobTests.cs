namespace Pelvetro.Tests;

// The build (F6): a function that a document's object module defines, once the build's tasks have built its clauses,
// evaluates: the engine (FunctionManager) asks the built list (PelvetroObjectTypeList) for them in the state the build set.
public class BuildJobTests
{
    [Fact]
    public void AFunctionOfAnObjectModuleEvaluatesAfterTheBuild()
    {
        var document = new TestDocument(built: true);
        int five = MathCommon.NameList.RegisterName("Five", "BuildJob");
        var function = new ObjectFunction(five);
        function.Add(MathCommon.NewNumber(5));
        document.Declare(five, function, NamesTypes.Integer);
        document.Build();

        var context = new MathContext(null, document, document.TypeComparer, ExecDetailStatus.DetailsOff);
        context.ExecuteFunction(five, MathCommon.NewMatchParametersExpr([], document.TypeComparer));

        Assert.False(context.HasError, context.Result?.ToString());
        Assert.Equal(5, MathCommon.GetReal(new MathOnlyObj(context.Result)));
        Assert.Null(context.Details);   // details are recorded only when they are on
    }
}
