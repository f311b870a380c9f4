/*
 * Edits a type expression that belongs to an object module item. Replacements become
 * DocumentReplaceTypeExpression commands tied to the parent's object item. When the whole
 * sub-expression is highlighted, it can be replaced only by a pasted type definition and cannot be
 * deleted.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Windows;

namespace Zenlavik.WPF
{
    public class MathTypeExpressionContent : MathExpressionContent
    {
        /// <summary>
        /// This is null when the parent is some other kind of content, and GetReplaceExprCommand
        /// relies on the parent being an ObjectModuleItemContent.
        /// </summary>
        private ObjectModuleItemContent ModuleItemContent => this.ParentContent as ObjectModuleItemContent;

        public MathTypeExpressionContent(MathOnlyObj expr, SymContextMenu menu, ContentBase parentContent) : base(expr, menu, parentContent)
        {

        }

        internal override DocumentReplaceExpression GetReplaceExprCommand(ExpressionReplacement replacement)
        {
            return new DocumentReplaceTypeExpression(replacement, this.ModuleItemContent.ObjectItem);
        }


        internal override bool CanPaste()
        {
            return Editable && this.SubExpr != null && PelvetroClipboard.ContainsData(PelvetroClipboardFormat.Expression);
        }

        internal override bool PasteDefault()
        {
            // Pasting into part of the expression falls back to the base behaviour.
            if (this.HighlightExpression != this.SubExpr)
            {
                return base.PasteDefault();
            }
            else
            {
                if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.Expression))
                {
                    MathOnlyObj expr = PelvetroClipboard.GetExpression();
                    // Only a clipboard expression whose name and parameter count form a type
                    // definition can replace the whole expression. Anything else shows a warning
                    // instead.
                    if (NamesCode.IsTypeDefinition(expr.NameID, expr.ParameterCount))
                    {
                        this.ReplaceHighlightExpression(expr, null);
                    }
                    else
                    {
                        MessageBox.Show("The expression must be a TypeDefinition object", "Invalid expression", MessageBoxButton.OK);
                    }
                    // True means the paste was dealt with, even when it was refused.
                    return true;
                }
            }
            return false;
        }

        internal override bool CanDelete()
        {
            // Parts of the expression can be deleted, but the whole type expression cannot.
            return this.HighlightExpression != this.SubExpr && base.CanDelete();
        }

        public override string ToString()
        {
            return "MathTypeExpressionContent - " + this.HighlightExpression.MathExpr.ToString();
        }

    }
}
