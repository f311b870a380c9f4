/*
 * Shows editable plain text whose box size comes from a cached text formatter. The constructor
 * takes the string from a TextProperty when one exists and otherwise from the expression name,
 * then applies formatting. CalculateSize measures the text only when SizeChanged is set.
 * ToExpression rebuilds a Text expression from the current string. SetMaxWidth is rerun on
 * construction, on each move and on each resize.
 */
using System;

using Pelvetro.Engine;

using Math = System.Math;

namespace Pelvetro.VisualDisplay
{
  public class TextDispObj : EditableTextDispBase
  {
    // Methods

    public TextDispObj(MathOnlyObj renderingExpr, IClassConverter classConverter, PaintObj parentObj)
    {
      ParentObj = parentObj;
      SetMaxWidth();
      MathOnlyObj Expr = renderingExpr.Parameter(1);
      MathOnlyObj Properties = renderingExpr.Parameter(2);
      Properties = Properties is not null ? new MathOnlyObj(Properties) : null;
      styleSettings.Update(renderingExpr, classConverter);
      // A Text expression keeps its string in a TextProperty; if that property is missing, the
      // expression name is shown instead.
      if (Expr.NameID == NamesText.Text)
      {
        TextProperty text = Expr.Properties.GetTextProperty();
        DisplayText = text is not null ? text.Text : Expr.Name;
      }
      else DisplayText = Expr.Name;
      BuildFormatExpression(GetStyleProperties(Expr, Properties));
      if (StylesAndClasses is null)
      {
        MathOnlyObj styleAndClass = new (NamesStyleSheets.Class) {
          new MathOnlyObj (NamesStyleSheets.Text)
        };
        StylesAndClasses = styleAndClass;
      }
    }

    public override void UpdateEditMode(EditType editMode)
    {
      PositionCaretAsText = editMode == EditType.Text;
    }

    public TextDispObj(TextDispObj original) : base(original) { }

    /// <summary>
    /// Refreshes the width limit after every move, whether or not the base reports that the object
    /// moved.
    /// </summary>
    public override bool Move(double x, double y, DispBoxCorner corner)
    {
      bool moved = base.Move(x, y, corner);
      SetMaxWidth();
      return moved;
    }

    public override void CalculateSize()
    {
      if (SizeChanged)
      {
        SetMaxWidth();
        formatter = FormatterCache.Get(this);
        PelvetroTextFormatter defaultFormatter = formatter;
        // When the text measures zero or negative height, a single default-size space is measured
        // instead, so the box never collapses.
        if (defaultFormatter.Height <= 0)
          defaultFormatter = FormatterCache.Get(new DefaultSizeTextSource(" ", new TextSettingData(this)));

        // Example: text of height 0 falls back to a space 4 wide and 16 high, so at Scale 1.5 the
        // box is 6 by 24; THYSize is then 12, because the real formatter's height is below 0.001.
        double newWidth = Math.Max(1, defaultFormatter.Width * Scale);
        double newHeight = Math.Max(1, defaultFormatter.Height * Scale);
        defaultSize = new System.Windows.Size(newWidth, newHeight);

        // Set the rendering width and height.
        XSize = defaultSize.Width;
        YSize = defaultSize.Height;

        // Set the THY size to half the height or the centerline if it exists.
        if (formatter.Height < 0.001) THYSize = defaultSize.Height / 2;
        else THYSize = formatter.CenterLine * Scale;

        // Clearing Positioned marks the object for layout again; clearing SizeChanged turns later
        // calls into no-ops until something sets it again.
        Positioned = false;

        SizeChanged = false;
      }
    }

    public override MathDispObj CloneMe()
    { return new TextDispObj(this); }

    internal override MathOnlyObj ToExpression()
    {
      MathOnlyObj textExpression = new (NamesText.Text);
      textExpression.Properties.SetText(DisplayText);
      return NamesRenderingDefinition.BuildText(textExpression, ToProperties());
    }

    public override void BuildREVisual()
    {
      REVisualObject = new TextREVisual(this);
    }

    public override HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos)
    {
      // Reads the text from the given expression rather than from DisplayText. For "hi", positions
      // 0 to 2 get a caret and 3 returns null; with no text, only position 0 gets a caret.
      string text = expr.Properties.GetText();
      if (text != null && charPos <= text.Length)
        return new HighlightMark(expr, new MathLocation(), charPos, MarkType.Caret);
      if (charPos == 0)
        return new HighlightMark(expr, new MathLocation(), 0, MarkType.Caret);
      return null;
    }

  }
}
