namespace Pelvetro.Tests;

// The build (Ctrl+F6, then F6): a function that a document's object module defines, once the build's tasks have built its
// clauses, evaluates: the engine (FunctionManager) asks the built list (PelvetroObjectTypeList) for them in the state the
// build set. An edit of a clause in the object module replaces its expression in place (ExpressionReplacement.MakeReplacement
// on the clause that ObjectClauseContent shows) and DocumentReplaceClauseExpression marks the definition list changed:
// F6 (BuildType.Changed) then rebuilds that object, so the edited clause evaluates.
public class BuildJobTests
{
    [Fact]
    public void AFunctionOfAnObjectModuleEvaluatesAfterTheBuildAndAgainAfterItsClauseIsEditedAndF6()
    {
        var document = new TestDocument(built: true);
        int seven = MathCommon.NameList.RegisterName("Seven", "BuildJob");
        var function = new ObjectFunction(seven);
        function.Add(MathCommon.NewNumber(7));
        document.Declare(seven, function, NamesTypes.Integer);
        // This is taken before the build because the build fills this same list: Evaluate checks
        // its ClauseStatus and Changed after each build.
        var list = (ObjectDefinitionTypeList)document.GetObjectDefinitionList(seven);
        document.Build();
        double? Evaluate()
        {
            // the build itself built the clauses and cleared the change, before the engine asks for them
            Assert.Equal((SymObjectStatus.SymInitialized, false), (list.ClauseStatus, list.Changed));
            var context = new MathContext(null, document, document.TypeComparer, ExecDetailStatus.DetailsOff);
            context.ExecuteFunction(seven, MathCommon.NewMatchParametersExpr([], document.TypeComparer));
            Assert.False(context.HasError, context.Result?.ToString());
            Assert.Null(context.Details);   // details are recorded only when they are on
            return MathCommon.GetReal(new MathOnlyObj(context.Result));
        }
        Assert.Equal(7, Evaluate());

        function[0].Clause.ReplaceBy(MathCommon.NewNumber(70));
        // F6 rebuilds only objects whose list is marked changed. ReplaceBy edits the clause in
        // place without marking it, so the test sets the flag as DocumentReplaceClauseExpression
        // would.
        list.Changed = true;
        document.Build(BuildType.Changed);

        // This gives 70, not a cached 7, because Build clears the builder's function cache and the
        // engine's functions before building again.
        Assert.Equal(70, Evaluate());
    }
}
