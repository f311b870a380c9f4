using System.Windows;
using System.Windows.Input;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using Pelvetro.WPF;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Math Clipboard Expression Math Expression Content Child content of the Math Expression Clipboard Item Content
    /// </summary>
    public class PelvetroClipboardExpressionContent : MathExpressionContent
    {
        /// <summary>
        /// Clipboard expressions are always treated as whole expressions.
        /// </summary>
        public override EditType EditMode
        {
            get { return EditType.Expression; }
        }

        /// <summary>
        /// Constructs the Math Clipboard Expression
        /// </summary>
        /// <param name="expr">Math only object to display in the clipboard.</param>
        /// <param name="parentContent">The parent content, should be part of a Math Document.</param>
        public PelvetroClipboardExpressionContent(MathOnlyObj expr, ContentBase parentContent) : base(parentContent)
        {
            // Works on a new object built from expr with its highlight cleared. The displayed
            // entry therefore carries no highlight from where it was copied.
            MathOnlyObj clone = new MathOnlyObj(expr) ;
            clone.ClearHighlight();

            HighlightExpression = new SymExpression(clone);

            ViewModel = new PelvetroClipboardExpressionViewModel(this);
            // Making SubExpr the same object as HighlightExpression is what lets the item's
            // CopyDefault and Delete treat the entry as fully highlighted.
            SubExpr = HighlightExpression;
            GenerateDisplay();
            // Rendered immediately at construction, so an entry is drawn as soon as the clipboard
            // list is rebuilt.
            RenderVisuals(RenderType.Immediate);
        }
    }

    /// <summary>
    /// Math Expression View Model for Clipboards.
    /// </summary>
    public class PelvetroClipboardExpressionViewModel : MathExpressionViewModel
    {
        /// <summary>
        /// Constructs the View Model for Clipboards.
        /// </summary>
        /// <param name="content">Math Clipboard Expression Content</param>
        public PelvetroClipboardExpressionViewModel(MathExpressionContent content) : base(content)
        { }

        /// <summary>
        /// Overrides to do nothing. Single Click actions aren't supposed to do anything since may be part of a drag/drop operation.
        /// </summary>
        /// <param name="sender">Not Used</param>
        /// <param name="e">Not Used</param>
        protected override void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Overrides to do nothing. Clipboard Expressions cannot be selected.
        /// </summary>
        /// <param name="sender">Not Used</param>
        /// <param name="e">Not Used</param>
        protected override void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
