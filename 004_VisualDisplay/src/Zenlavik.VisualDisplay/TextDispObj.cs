/*
 * Shows a text object, or any other object's name, as a text run whose width limit follows its
 * position. The constructor reads the text and style from the rendering expression. Move and
 * CalculateSize refresh the width limit, and CalculateSize measures empty text as a single space
 * so the box keeps a line's height. ToExpression turns the displayed text back into a text object
 * with the current properties.
 */
namespace Zenlavik.VisualDisplay
{
    using Zenlavik.Engine;
    using System;

    public class TextDispObj : EditableTextDispBase
    {
        public TextDispObj(MathOnlyObj renderingExpr, IClassConverter classConverter, PaintObj parentObj)
        {
            ParentObj = parentObj;
            // Sets the width limit from the position known at construction; Move updates it later.
            SetMaxWidth();

            MathOnlyObj renderMech = renderingExpr.Parameter(1);
            MathOnlyObj renderDefProps = renderingExpr.Parameter(2);
            if (renderDefProps != null)
            {
                renderDefProps = new MathOnlyObj(renderDefProps);
            }

            styleSettings.Update(renderingExpr, classConverter);

            if (renderMech.NameID == NamesText.Text)
            {
                var textProps = renderMech.Properties.GetTextProperty();
                // A text object without a text property falls back to its name.
                DisplayText = textProps != null ? textProps.Text : renderMech.Name;
            }
            else
            {
                DisplayText = renderMech.Name;
            }

            BuildFormatExpression(GetStyleProperties(renderMech, renderDefProps));

            if (StylesAndClasses == null)
            {
                MathOnlyObj classRenderDef = new MathOnlyObj(NamesStyleSheets.Class);
                classRenderDef.Add(new MathOnlyObj(NamesStyleSheets.Text));
                StylesAndClasses = classRenderDef;
            }
        }

        public TextDispObj(TextDispObj original)
            : base(original)
        {
        }

        public override bool Move(double x, double y, DispBoxCorner corner)
        {
            var retVal = base.Move(x, y, corner);

            // The width limit depends on AbsX, so it is recomputed after each move; when it
            // changes, SizeChanged is set and the next CalculateSize measures again.
            SetMaxWidth();

            return retVal;
        }

        /// <summary>
        /// If the size was changed, recalculates the size of the object.
        /// </summary>
        public override void CalculateSize()
        {
            if (SizeChanged)
            {
                // The limit is refreshed first so that the formatter fetched next sees the current
                // width.
                SetMaxWidth();

                formatter = FormatterCache.Get(this);

                var newFormatter = formatter;
                // Empty text measures zero height, so the box is sized from a single space with
                // the same settings, while formatter keeps the real text.
                if (newFormatter.Height <= 0)
                {
                    newFormatter = FormatterCache.Get(new DefaultSizeTextSource(" ", new TextSettingData(this)));
                }

                double xSize = Math.Max(1, newFormatter.Width * Scale);
                double ySize = Math.Max(1, newFormatter.Height * Scale);
                defaultSize = new System.Windows.Size(xSize, ySize);

                XSize = defaultSize.Width;
                YSize = defaultSize.Height;

                // The center line still comes from the formatter of the real text; when that has
                // zero height, the center falls back to half the box, so a space 16 high at scale
                // 1 gives a center of 8.
                if (formatter.Height < 0.001)
                {
                    THYSize = (defaultSize.Height / 2);
                }
                else
                {
                    THYSize = formatter.CenterLine * Scale;
                }

                Positioned = false;
                SizeChanged = false;
            }
        }

        public override MathDispObj CloneMe()
        {
            return new TextDispObj(this);
        }

        internal override MathOnlyObj ToExpression()
        {
            var retVal = new MathOnlyObj(NamesText.Text);
            retVal.Properties.SetText(DisplayText);

            return NamesRenderingDefinition.BuildText(retVal, ToProperties());
        }

        public override void BuildREVisual()
        {
            REVisualObject = new TextREVisual(this);
        }

        public override HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos)
        {
            string text = expr.Properties.GetText();
            // Offsets up to the expression's text length are accepted, and offset 0 is accepted
            // even when the expression has no text; any other offset gives null.
            if (text != null && charPos <= text.Length)
            {
                return new HighlightMark(expr, new MathLocation(), charPos, MarkType.Caret);
            }
            else if (charPos == 0)
            {
                return new HighlightMark(expr, new MathLocation(), 0, MarkType.Caret);
            }
            return null;
        }
    }
}
