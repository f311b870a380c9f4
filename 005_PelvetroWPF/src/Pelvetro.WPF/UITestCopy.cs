/*
 * Puts a given expression on the application clipboard in the Pelvetro expression format, as a
 * user copy would. The argument reaches the UI thread as the Send state. There it is wrapped in a
 * MathOnlyObj with its highlight cleared and stored as an XML string under the Expression
 * clipboard format.
 */
using System.Threading;
using System.Windows;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class UITestCopy : UITestStep
    {
        public UITestCopy(MathInfo expr)
            : base(expr)
        {
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            var exprToCopy = expr.Parameter(1);
            // Send blocks until the clipboard write has finished, so the result below is built
            // only after the copy.
            uiContext.Send(ExecuteCopy, exprToCopy);

            // return the expression so Pelvetro considers the UITest correct
            return expr.Remove(exprToCopy);
        }

        protected override void ValidateExpr()
        {
            valid = expr.ParameterCount == 1;
        }

        void ExecuteCopy(object state)
        {
            var exprToCopy = state as MathInfo;
            if (exprToCopy != null)
                SymExpressionClipboard.SetDataObject(BuildDataObject(exprToCopy));
        }

        private DataObject BuildDataObject(MathInfo exprInfo)
        {
            var dataObject = new DataObject();
            if (exprInfo != null)
            {
                var mathOnlyObj = new MathOnlyObj(exprInfo);
                // Clearing first keeps the expression's highlight state out of the copied XML.
                mathOnlyObj.ClearHighlight();

                dataObject.SetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.Expression), mathOnlyObj.ToXml().ToString());
            }
            return dataObject;
        }
    }
}
