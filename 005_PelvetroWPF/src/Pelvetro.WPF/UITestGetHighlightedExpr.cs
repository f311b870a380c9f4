/*
 * Returns the type-inferred expression of the math expression being edited inside the focused
 * editable content. The step takes no argument. Anything other than editable content whose active
 * part is a math expression with a sub-expression yields null.
 */
using System.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class UITestGetHighlightedExpr : UITestStep
    {
        public UITestGetHighlightedExpr(MathInfo expr)
            : base(expr)
        { }

        protected override void ValidateExpr()
        {
            valid = expr.ParameterCount == 0;
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            var editableContent = UICommon.FocusedContent as EditableContentBase;
            if (editableContent != null)
            {
                var mathContent = editableContent.ActiveContent as MathExpressionContent;
                if (mathContent != null && mathContent.SubExpr != null)
                    return TypeInferencer.Inference(mathContent.SubExpr.MathExpr, mathContent.TypeComparer);
            }
            return null;
        }
    }
}
