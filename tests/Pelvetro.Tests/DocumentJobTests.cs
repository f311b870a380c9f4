namespace Pelvetro.Tests;

// Editing in a document module: the marks that the editor's highlights set are the ones that the display looks for.
public class DocumentJobTests
{
    [Fact]
    public void TheCaretIsFoundOnTheSubExpressionWhoseHighlightCarriesIt()
    {
        var name = new MathOnlyObj(MathCommon.NameList.RegisterName("y", "Variables"));
        var expr = new MathOnlyObj(MathCommon.NameList.RegisterName("f", "Test")) { name, MathCommon.NewNumber("2") };
        // as TextHighlighter.Highlight puts the caret into a name: the anchor and the caret at one character position
        var caret = new HighlightMark(expr, MathLocation.Create(expr, name), 1, MarkType.Caret);
        expr.UpdateTextHighlight(new HighlightMark(caret, MarkType.Start), caret, expr);

        // SymExpression.GetSubExpr asks node by node, so the sub expression is the name, not the whole expression
        Assert.False(expr.HasHighlightMark(MarkType.Caret));
        Assert.True(name.HasHighlightMark(MarkType.Caret));
        // EditableTextDispBase.GetCaretPosition
        Assert.Equal(1, new HighlightMark(name, MarkType.Caret, true).TextPosition);
    }
}
