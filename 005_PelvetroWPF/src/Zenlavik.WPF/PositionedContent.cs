/*
 * Resets the edit mode after a highlight change when the current mode no longer fits this
 * positioned content. A Name edit falls back to Expression when the content is not editable or
 * cannot be in name mode. A Text edit falls back only when it is not editable. A change goes
 * through UpdateEditMode as an undoable EditModeChangeCommand, and the method reports whether a
 * change was made.
 */
using System.Windows;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    public abstract class PositionedContent : ContentBase
    {
        public abstract PositionedPaintObj PositionedObject { get; }

        protected PositionedContent(ContentBase parentContent)
            : base(parentContent)
        {
        }

        internal abstract Point GetNearestPointInExpr(System.Windows.Point position);

        public bool EditModeAfterChangeHighlight()
        {
            EditType newEditMode = EditMode;
            // Modes without a case here, such as None, stay unchanged and give false.
            switch (EditMode)
            {
                case EditType.Name:
                    if (!Editable)
                        newEditMode = EditType.Expression;
                    // The base CanBeNameMode returns false, so content that doesn't override it
                    // always leaves Name mode; for example, Name becomes Expression and the method
                    // returns true.
                    if (!CanBeNameMode(TypeComparer))
                        newEditMode = EditType.Expression;
                    break;
                case EditType.Text:
                    if (!Editable)
                        newEditMode = EditType.Expression;
                    break;
                case EditType.Expression:
                    break;
            }

            if (newEditMode != EditMode)
            {
                // Passes false for a new undo group and leaves hasUndo at its default of true, so
                // the command goes up the parent chain as an undoable change.
                UpdateEditMode(newEditMode, false);
                return true;
            }
            return false;
        }

        public virtual bool CanBeNameMode(ITypeComparer typeComparer)
        {
            return false;
        }
    }
}
