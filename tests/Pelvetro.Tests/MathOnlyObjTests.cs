namespace Pelvetro.Tests;

// The engine's untyped expression (MathOnlyObj): a command's result comes back into the editor.
public class MathOnlyObjTests
{
    private readonly TestDocument document = new();
    private readonly int f = MathCommon.NameList.RegisterName("f", "Test");
    private readonly int y = MathCommon.NameList.RegisterName("y", "Variables");

    private static MathOnlyObj StyleClass(string name) => new(NamesStyleSheets.Class) { MathCommon.NewText(name) };

    // A display command (ExpressionType DisplaySettings) is handed the edited expression by CommandFunctionInfo, its settings
    // and text highlight made objects that the command reads and changes; CommandProcessor converts its result back.
    private MathInfo HandedToDisplayCommand(MathOnlyObj edited, int editMode)
    {
        var command = new CommandFunctionInfo(f, document);
        command.Update(new MathOnlyObj(NamesProperties.CommandParameters) { new MathOnlyObj(NamesProperties.Expression) },
            new MathOnlyObj(NamesProperties.ExpressionType) { new MathOnlyObj(NamesProperties.DisplaySettings) });
        command.UpdateModuleSettings(new MathOnlyObj(NamesSettings.EditModeSetting) { new MathOnlyObj(editMode) });
        return command.BuildMatchExpression(edited).Parameter(1);
    }

    [Fact]
    public void ADisplayCommandResultGetsBackItsSettingsDigitsAndTextHighlight()
    {
        var name = new MathOnlyObj(y);
        name.Properties.Add(new SettingProperty(StyleClass("big")));
        name.SetHighlightProperty(1, 2, MarkType.Start, MarkType.Caret);
        var number = MathCommon.NewNumber("2.50");
        var edited = new MathOnlyObj(f) { name, number };

        MathInfo handed = HandedToDisplayCommand(edited, NamesSettings.TextMode);

        Assert.Equal(NamesSettings.Settings, handed.Parameter(1).Parameter(1).NameID);   // Highlight1(Settings(y, Class("big")), ...)
        Assert.Equal(NamesSettings.Settings, handed.Parameter(2).NameID);                // Settings(2.50, DisplayDigits(3))
        MathOnlyObj back = MathOnlyObj.ConvertDisplayObjects(handed, false);   // as a command that changes nothing returns it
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
        MathOnlyObj back = MathOnlyObj.ConvertDisplayObjects(HandedToDisplayCommand(edited, NamesSettings.ExpressionMode), highlightFound: true);

        Assert.True(back.IsSameAs(edited), back.ToString());
        Assert.False(back.HasHighlight());
    }
}
