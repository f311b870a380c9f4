/*
 * Reports the highlight held by a math expression, taken either from the focused content or from
 * one indexed expression of a document or unit test module. The optional argument is turned into
 * selectedIndex during validation. ExecuteValid resolves the target content first. It returns
 * Highlight(inferred expression, highlight), or CoreNone when no highlight property is present.
 */
using System.Linq;
using System.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class UITestGetHighlight : UITestStep
    {
        /// <summary>
        /// Set from the argument in ValidateExpr, with -1 meaning the focused content itself.
        /// Without an argument it keeps its default of 0.
        /// </summary>
        private int selectedIndex;

        public UITestGetHighlight(MathInfo expr) : base(expr)
        {
        }

        protected override void ValidateExpr()
        {
            if (expr.ParameterCount == 0)
            {
                valid = true;
            }
            else if (expr.ParameterCount == 1)
            {
                selectedIndex = GetSelected(1);
                valid = true;
            }
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            var activeContent = UICommon.FocusedContent;
            ContentBase selectedContent = null;
            // A negative index targets the focused content. Otherwise the index picks an entry
            // from a document module's Expressions or a unit test's Items; index 2 with three
            // entries picks the third. An index out of range leaves selectedContent null.
            if (selectedIndex < 0)
            {
                selectedContent = activeContent;
            }
            else
            {
                var docModuleContent = activeContent as DocumentModuleContent;
                if (docModuleContent != null)
                {
                    if (selectedIndex < docModuleContent.Expressions.Count)
                    {
                        selectedContent = docModuleContent.Expressions[selectedIndex].Content;
                    }
                }
                else
                {
                    var unitTestContent = activeContent as UnitTestContent;
                    if (unitTestContent != null && selectedIndex < unitTestContent.Items.Count)
                    {
                        var item = unitTestContent.Items[selectedIndex].Content as UnitTestItemContent;
                        if (item != null)
                        {
                            selectedContent = item.Expression;
                        }
                    }
                }
            }

            var mathContent = selectedContent as MathExpressionContent;
            // Any null link in this chain, or an expression without a highlight property, falls
            // through to CoreNone.
            if (mathContent != null && mathContent.SubExpr != null && mathContent.SubExpr.MathExpr != null
                && mathContent.SubExpr.MathExpr.HasHighlightProperty())
            {
                var typeExpr = TypeInferencer.Inference(mathContent.SubExpr.MathExpr, mathContent.TypeComparer);
                // SingleOrDefault throws if the expression carries more than one highlight
                // property.
                var highlightProperty =
                    (HighlightProperty)mathContent.SubExpr.MathExpr.Properties.Get(PropertyType.Highlight).SingleOrDefault();
                var highlightExpr = highlightProperty.ToSym(mathContent.TypeComparer);

                return new MathInfo(MathCommon.NameList.RegisterName("Highlight", "UITest"),
                    MathCommon.GetParameters(typeExpr, highlightExpr), null, Predefined.TypeObject, typeComparer: mathContent.TypeComparer);
            }

            return Predefined.CoreNone;
        }
    }
}
