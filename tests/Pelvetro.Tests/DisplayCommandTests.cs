using System.Reflection;
using Pelvetro.WPF;

namespace Pelvetro.Tests;

// A display command's result comes back into the editor: the engine's untyped expression (MathOnlyObj) converts it.
public class DisplayCommandTests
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
        // The edit mode decides how highlights are handed: text mode here, name mode in the last
        // test.
        command.UpdateModuleSettings(new MathOnlyObj(NamesSettings.EditModeSetting) { new MathOnlyObj(editMode) });
        // Parameter 1 of the match expression is the edited expression as the command receives it.
        return command.BuildMatchExpression(edited).Parameter(1);
    }

    // CommandProcessor.ProcessObject: a result holding both kinds of highlight objects counts as its highlight found
    private static MathOnlyObj Back(MathInfo result) => MathOnlyObj.ConvertDisplayObjects(result,
        !(bool)typeof(CommandProcessor).GetMethod("IsValidHighlight", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [result]));

    [Fact]
    public void ADisplayCommandResultGetsBackItsSettingsDigitsAndTextHighlight()
    {
        var name = new MathOnlyObj(y);
        name.Properties.Add(new SettingProperty(StyleClass("big")));
        // This is a text highlight inside the name: characters 1 to 2, starting with a Start mark
        // and ending at the caret.
        name.SetHighlightProperty(1, 2, MarkType.Start, MarkType.Caret);
        // The text "2.50" keeps its trailing zero, so the number carries three significant digits
        // and is handed as DisplayDigits(3).
        var edited = new MathOnlyObj(f) { name, MathCommon.NewNumber("2.50") };

        MathInfo handed = HandedToDisplayCommand(edited, NamesSettings.TextMode);

        Assert.Equal(NamesSettings.Settings, handed.Parameter(1).Parameter(1).NameID);   // Highlight1(Settings(y, Class("big")), ...)
        MathInfo digits = handed.Parameter(2).Parameter(2).Parameter(1);                  // Settings(2.50, DisplayDigits(3))
        MathOnlyObj back = Back(handed.Replace(digits, MathCommon.NewNumber(5, document.TypeComparer)));   // as a command showing five digits returns it
        Assert.True(back.IsSameAs(edited), back.ToString());
        var setting = Assert.Single(back.Parameter(1).GetStyleProperties());
        Assert.True(setting.Expression.IsSameAs(StyleClass("big")));
        HighlightProperty highlight = back.Parameter(1).GetHighlightProperty();
        Assert.Equal((1, 2, MarkType.Start, MarkType.Caret), (highlight.HighlightStart, highlight.HighlightEnd, highlight.MarkStart, highlight.MarkEnd));
        Assert.Same(back.Parameter(1), back.FindHighlightProperty());
        // Only the digit count changes, from 3 to 5; the value stays 2.5.
        Assert.Equal(5, back.Parameter(2).Value.Digits);
        Assert.Equal(2.5, back.Parameter(2).Value.Value);
    }

    // a command result Settings(number, DisplayDigits(n)) shows the number rounded to n significant digits
    [Fact]
    public void ANumberShownWithFewerDigitsIsRoundedToThem()
    {
        string Shown(string number, int digits) => Back(TypeInferencer.Inference(new MathOnlyObj(NamesSettings.Settings)
            { MathCommon.NewNumber(number), new MathOnlyObj(NamesSettings.DisplayDigits) { MathCommon.NewNumber(digits) } }, document.TypeComparer)).Value.ValueString;

        // 123.456 to three significant digits gives 123.
        Assert.Equal("123", Shown("123.456", 3));
        // Leading zeros aren't significant: 0.001234 to two digits gives 0.0012.
        Assert.Equal("0.0012", Shown("0.001234", 2));
    }

    // in name mode a highlighted empty box is handed as a Highlight object, a highlighted name as a Highlight1 object
    [Fact]
    public void AResultWithBothKindsOfHighlightComesBackWithoutHighlights()
    {
        var name = new MathOnlyObj(y);
        // With no arguments, the name and the box are each highlighted whole, so the result
        // carries both kinds of highlight object.
        name.SetHighlightProperty();
        var box = new MathOnlyObj(NamesCore.EmptyBox);
        box.SetHighlightProperty();
        var edited = new MathOnlyObj(f) { name, box };

        MathOnlyObj back = Back(HandedToDisplayCommand(edited, NamesSettings.NameMode));

        Assert.True(back.IsSameAs(edited), back.ToString());
        Assert.False(back.HasHighlight());
    }
}
