namespace Pelvetro.Tests;

// The engine's untyped expression (MathOnlyObj): a command's result comes back into the editor.
public class MathOnlyObjTests
{
    // The build's object index (SymBuild in the program); the settings and highlight objects need no declarations.
    private sealed class EmptyIndex : IBuildData
    {
        public IEnumerable<IObjectTypeList> ObjectList => [];
        public IObjectTypeList GetObjectDefinitionList(int nameId) => null;
    }

    private readonly TypesTypeComparer typeComparer = new(null, new EmptyIndex());
    private readonly int f = MathCommon.NameList.RegisterName("f", "Test");
    private readonly int y = MathCommon.NameList.RegisterName("y", "Variables");

    private static MathOnlyObj StyleClass(string name) => new(NamesStyleSheets.Class) { MathCommon.NewText(name) };

    // As CommandFunctionInfo.BuildExpressionParameter hands an edited expression to a display command
    // (its settings and its text highlight become objects), and as CommandProcessor takes the result back.
    private MathOnlyObj ThroughDisplayCommand(MathOnlyObj edited, EditType editMode, bool highlightFound = false)
    {
        var input = new MathOnlyObj(edited);
        SettingExpressions.AddHighlightSettings(input, typeComparer);
        MathInfo result = TypeInferencer.Inference(MathCommon.BuildHighlightObjects(input, editMode), typeComparer);
        return MathOnlyObj.ConvertDisplayObjects(result, highlightFound);
    }

    [Fact]
    public void ADisplayCommandResultGetsBackItsSettingsDigitsAndTextHighlight()
    {
        var name = new MathOnlyObj(y);
        name.Properties.Add(new SettingProperty(StyleClass("big")));
        name.SetHighlightProperty(1, 2, MarkType.Start, MarkType.Caret);
        var number = MathCommon.NewNumber("2.50");
        var edited = new MathOnlyObj(f) { name, number };

        MathOnlyObj back = ThroughDisplayCommand(edited, EditType.Text);

        Assert.True(back.IsSameAs(edited), back.ToString());
        var setting = Assert.Single(back.Parameter(1).GetStyleProperties());
        Assert.True(setting.Expression.IsSameAs(StyleClass("big")));
        HighlightProperty highlight = back.Parameter(1).GetHighlightProperty();
        Assert.Equal((1, 2, MarkType.Start, MarkType.Caret), (highlight.HighlightStart, highlight.HighlightEnd, highlight.MarkStart, highlight.MarkEnd));
        Assert.Same(back.Parameter(1), back.FindHighlightProperty());
        Assert.Equal(number.Value.Digits, back.Parameter(2).Value.Digits);
        Assert.Equal(2.5, back.Parameter(2).Value.Value);
    }

    [Fact]
    public void AResultWithAnInvalidHighlightComesBackWithoutHighlights()
    {
        var name = new MathOnlyObj(y);
        name.SetHighlightProperty();
        var edited = new MathOnlyObj(f) { name, MathCommon.NewText("t") };

        // CommandProcessor passes highlightFound = true when a result holds both kinds of highlight objects
        MathOnlyObj back = ThroughDisplayCommand(edited, EditType.Expression, highlightFound: true);

        Assert.True(back.IsSameAs(edited), back.ToString());
        Assert.False(back.HasHighlight());
    }
}
