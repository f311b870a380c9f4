/*
 * Shows a value object's value string as editable text and turns that text back into a number
 * object. The text comes from the value property, or from the object's name when there is none.
 * The style comes from the rendering properties.
 */
namespace Zenlavik.VisualDisplay
{
    using Zenlavik.Engine;

    public class ValueDispObj : EditableTextDispBase
    {
        public ValueDispObj(ValueDispObj original)
            : base(original)
        {
        }

        public ValueDispObj(MathOnlyObj renderingExpr, IClassConverter classConverter, PaintObj parentObj)
        {
            ParentObj = parentObj;
            // A limit of int.MaxValue means the width limit never constrains the value.
            MaxWidth = int.MaxValue;

            MathOnlyObj renderMech = renderingExpr.Parameter(1);
            var valProps = renderMech.Properties.GetValue() as ValueProperty;
            DisplayText = valProps != null ? valProps.ValueString : renderMech.Name;

            styleSettings.Update(renderingExpr, classConverter);

            MathOnlyObj renderDefProps = renderingExpr.Parameter(2);
            FromRenderingDefinitionProperties(renderDefProps);
        }

        public override MathDispObj CloneMe()
        {
            return new ValueDispObj(this);
        }

        internal override MathOnlyObj ToExpression()
        {
            var retVal = new MathOnlyObj(NamesMath.Num);
            // The displayed text is stored as-is as the number's value.
            retVal.Properties.Add(new ValueProperty(DisplayText));
            return NamesRenderingDefinition.BuildValue(retVal, ToProperties());
        }

        public override HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos)
        {
            // Offsets past the end of the text give no mark.
            if (charPos > DisplayText.Length)
                return null;
            return new HighlightMark(expr, new MathLocation(), charPos, MarkType.Caret);
        }
    }
}
