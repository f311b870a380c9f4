/*
 * Shows a name object's name as editable text and turns it back into a registered name expression.
 * The first parameter of the rendering expression gives the name, and the second gives its style
 * properties, which are copied before they are read. Caret placement is switched off.
 */
namespace Zenlavik.VisualDisplay
{
    using Zenlavik.Engine;

    public class NameDispObj : EditableTextDispBase
    {
        public NameDispObj(MathOnlyObj renderingExpr, IClassConverter classConverter, PaintObj parentObj)
        {
            ParentObj = parentObj;
            // A width limit of int.MaxValue means the limit never constrains the name, unlike the
            // margin-based limit that text objects compute.
            MaxWidth = int.MaxValue;

            MathOnlyObj renderMech = renderingExpr.Parameter(1);
            MathOnlyObj renderDefProps = renderingExpr.Parameter(2);
            if (renderDefProps != null)
            {
                renderDefProps = new MathOnlyObj(renderDefProps);
            }

            styleSettings.Update(renderingExpr, classConverter);

            DisplayText = renderMech.Name;

            BuildFormatExpression(GetStyleProperties(renderMech, renderDefProps));

            // When the rendering properties give no style class, the object falls back to the text
            // class.
            if (StylesAndClasses == null)
            {
                MathOnlyObj classRenderDef = new MathOnlyObj(NamesStyleSheets.Class);
                classRenderDef.Add(new MathOnlyObj(NamesStyleSheets.Text));
                StylesAndClasses = classRenderDef;
            }
        }

        public NameDispObj(NameDispObj original)
            : base(original)
        {
        }

        public override MathDispObj CloneMe()
        {
            return new NameDispObj(this);
        }

        internal override MathOnlyObj ToExpression()
        {
            // The text is registered as a name under "Local" before it is wrapped with the current
            // properties.
            var expr = MathCommon.NameList.RegisterName(DisplayText, "Local");
            return NamesRenderingDefinition.BuildName(new MathOnlyObj(expr), ToProperties());
        }

        public override bool IsCaretEnabled(MathOnlyObj expr)
        {
            return false;
        }
        public override void BuildREVisual()
        {
            REVisualObject = new TextREVisual(this);
        }

        public override HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos)
        {
            // Offsets past the end give no mark, and any offset up to the length gets a caret with
            // an empty location.
            if (charPos > DisplayText.Length)
                return null;
            return new HighlightMark(expr, new MathLocation(), charPos, MarkType.Caret);
        }
    }
}
