/*
 * Expression content for one property of an object-module item, and its parent is expected to be
 * an ObjectModuleItemContent. When the whole expression is selected, paste, delete, Enter and
 * Insert act on the property row: Delete removes it through the parent, and Insert adds a new
 * property at this one's index. With a partial selection, the base expression behaviour applies.
 * Replacements become property-specific commands carrying the property and its item.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class MathPropertyContent : MathExpressionContent
    {
        /// <summary>
        /// Null when the parent is of another type; Item and Insert rely on this cast.
        /// </summary>
        private ObjectModuleItemContent ModuleItemContent
        {
            get
            {
                return this.ParentContent as ObjectModuleItemContent;
            }
        }

        public ObjectModuleItem Item
        {
            get { return this.ModuleItemContent.ObjectItem; }
        }

        public ObjectProperty Property { get; }

        /// <summary>
        /// Passes the property's expression and the type-definition menu to the base; the leading
        /// box uses the property brush.
        /// </summary>
        public MathPropertyContent(ObjectProperty property, ContentBase parentContent)
            : base(property.Expression, ObjectModuleTypeDefinitionContextMenu.Menu, parentContent)
        {
            this.Property = property;
            this.LeadingBox = ResourceManager.PropertyLeadBox;
        }

        /// <summary>
        /// Replacements carry the property and its item so the command can update the property, not
        /// only the expression.
        /// </summary>
        internal override DocumentReplaceExpression GetReplaceExprCommand(ExpressionReplacement replacement)
        {
            return new DocumentReplacePropertyExpression(replacement, this.Property, this.Item);
        }

        /// <summary>
        /// A whole-expression selection is always pasteable here, without the base class's
        /// clipboard and editability checks.
        /// </summary>
        internal override bool CanPaste()
        {
            return this.HighlightExpression == this.SubExpr || base.CanPaste();
        }

        internal override bool CanDelete()
        {
            return this.HighlightExpression == this.SubExpr || base.CanDelete();
        }
        
        internal override bool CanEnter()
        {
            return this.HighlightExpression == this.SubExpr;
        }
        
        internal override bool CanInsert()
        {
            return this.HighlightExpression == this.SubExpr;
        }
        
        /// <summary>
        /// A whole-expression selection deletes the property row through the parent.
        /// </summary>
        internal override bool Delete()
        {
            if (this.HighlightExpression == this.SubExpr)
            {
                return this.ParentContent.Delete();
            }
            else
            {
                return base.Delete();
            }
        }
        
        internal override bool Insert()
        {
            if (this.HighlightExpression == this.SubExpr)
            {
                // The new property goes at this property's index in the parent's Properties list;
                // the cast relies on the view model each constructor creates.
                int position = this.ModuleItemContent.Properties.IndexOf((MathExpressionViewModel)this.ViewModel);
                ObjectModuleItemInsertProperty command = new ObjectModuleItemInsertProperty(null, position, this.ModuleItemContent);
                this.ProcessCommand(command);
                return true;
            }
            else
            {
                return base.Insert();
            }
        }
    }
}
