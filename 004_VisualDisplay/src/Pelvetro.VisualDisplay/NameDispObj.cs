/*
 * Shows a name as editable text. The constructor takes the name from the rendering expression's
 * first parameter and its formatting from the second. ToExpression registers the current text in
 * the name list and rebuilds a name expression from it, so edits carry back into the expression.
 */
using Pelvetro.Engine;

using Math = System.Math;

namespace Pelvetro.VisualDisplay
{
  public class NameDispObj : EditableTextDispBase
  {
    // Methods

    public NameDispObj(MathOnlyObj renderingExpr, IClassConverter classConverter, PaintObj parentObj)
    {
      ParentObj = parentObj;
      // Width is left effectively unbounded, whereas TextDispObj sets its limit through
      // SetMaxWidth.
      MaxWidth = int.MaxValue;
      MathOnlyObj Expr = renderingExpr.Parameter(1);
      MathOnlyObj Properties = renderingExpr.Parameter(2);
      Properties = Properties is not null ? new MathOnlyObj(Properties) : null;
      styleSettings.Update(renderingExpr, classConverter);
      DisplayText = Expr.Name;
      BuildFormatExpression(GetStyleProperties(Expr, Properties));
      // If BuildFormatExpression supplied no class, the Text class is used so the object still has
      // a style class.
      if (StylesAndClasses is null)
      {
        MathOnlyObj styleAndClass = new (NamesStyleSheets.Class) {
          new MathOnlyObj (NamesStyleSheets.Text)
        };
        StylesAndClasses = styleAndClass;
      }
    }

    public NameDispObj(NameDispObj original) : base(original) { }

    public override MathDispObj CloneMe()
    { return new NameDispObj(this); }

    public override void UpdateEditMode(EditType editMode)
    {
      PositionCaretAsText = editMode == EditType.Text;
    }

    internal override MathOnlyObj ToExpression()
    {
      return NamesRenderingDefinition.BuildName(
        new MathOnlyObj(MathCommon.NameList.RegisterName(DisplayText, "Local")), ToProperties());
    }

    public override bool IsCaretEnabled(MathOnlyObj expr)
    { return false; }

    public override void BuildREVisual()
    {
      REVisualObject = new TextREVisual(this);
    }

    /// <summary>
    /// Positions 0 through DisplayText.Length are accepted; for "abc", charPos 3 is the caret after
    /// the last letter and 4 returns null.
    /// </summary>
    public override HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos)
    {
      if (charPos > DisplayText.Length)
        return null;
      return new HighlightMark(expr, new MathLocation(), charPos, MarkType.Caret);
    }

  }

}
