/*
 * Shows a numeric value as editable text, taken from the expression's ValueProperty string or, if
 * there is none, from its name. ToExpression wraps the edited string in a new ValueProperty on a
 * Num expression.
 */
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
  public class ValueDispObj : EditableTextDispBase
  {
    public ValueDispObj(ValueDispObj original) : base(original) { }


    // Methods
    public ValueDispObj(MathOnlyObj renderingExpr, IClassConverter classConverter, PaintObj parentObj)
    {
      ParentObj = parentObj;
      MaxWidth = int.MaxValue;
      MathOnlyObj Expr = renderingExpr.Parameter(1);
      ValueProperty valueProperty = (Expr.Properties.GetValue() as ValueProperty);
      DisplayText = valueProperty is not null ? valueProperty.ValueString : Expr.Name;
      styleSettings.Update(renderingExpr, classConverter);
      MathOnlyObj Properties = renderingExpr.Parameter(2);
      // Formatting comes from the second parameter through FromRenderingDefinitionProperties, not
      // through the BuildFormatExpression path used by the name and text objects.
      FromRenderingDefinitionProperties(Properties);
    }

    public override MathDispObj CloneMe()
    { return new ValueDispObj(this); }

    public override void UpdateEditMode(EditType editMode)
    {
      PositionCaretAsText = editMode == EditType.Text;
    }

    internal override MathOnlyObj ToExpression()
    {
      MathOnlyObj valueExpression = new (NamesMath.Num);
      valueExpression.Properties.Add(new ValueProperty(DisplayText));
      return NamesRenderingDefinition.BuildValue(valueExpression, ToProperties());
    }

    public override HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos)
    {
      // Caret positions run from 0 to the text length: for "3.14", 4 is after the last digit and 5
      // returns null.
      if (charPos > DisplayText.Length)
        return null;
      return new HighlightMark(expr, new MathLocation(), charPos, MarkType.Caret);
    }

  }
}
