/*
 * Command that sets how a positioned paint object is aligned to the margin, with undo. `Execute`
 * first builds an inverse command holding the object's current alignment, and, when that alignment
 * is NONE, its current absolute position. It then applies the new alignment, either placing the
 * object at a stored point or marking its position for recalculation, and it marks its rendering
 * as changed.
 */
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System.Windows;

namespace Zenlavik.DataController
{
    public class SetMarginCommand : ActionCommandContainer
    {
        private readonly PositionedPaintObj expr;
        private readonly AlignmentType alignment;
        /// <summary>
        /// Used only when the target alignment is NONE. It is preset on undo commands and captured
        /// from the object otherwise.
        /// </summary>
        private Point location;
        private bool locationSet;

        public SetMarginCommand(PositionedPaintObj expr, AlignmentType alignment)
            : base(ActionCommandType.SETMARGIN)
        {
            this.expr = expr;
            this.alignment = alignment;
        }

        #region ActionCommand implementation

        public override void Execute()
        {
            // The undo command restores the alignment in force before this change.
            SetMarginCommand undoCommand = new SetMarginCommand(expr, expr.MarginAlignment) { CommandSource = CommandSource };

            // At this point, we're still in a main window task thread and it's ok
            // to get these values from the Property, which locks.
            if (expr.MarginAlignment == AlignmentType.NONE)
            {
                undoCommand.location = new Point(expr.AbsX, expr.AbsY);
                undoCommand.locationSet = true;
            }

            // A command created directly has no preset point, so it uses the object's position at
            // the moment it is executed.
            if (!locationSet)
                location = new Point(expr.AbsX, expr.AbsY);

            expr.MarginAlignment = alignment;

            // NONE places the object at the stored point. Any other alignment only marks the
            // position as changed, so it is computed elsewhere.
            if (alignment == AlignmentType.NONE)
            {
                expr.LocateAt(location.X, location.Y);
            }
            else
            {
                // invalidate position
                expr.SetPositionChanged();
            }

            // invalidate rendering
            expr.SetRenderingChanged();

            // Set as done!
            Status = ActionCommandStatus.DONE;

            // The undo is set only once, so executing again does not replace it with an inverse of
            // the later state.
            if (Undo == null)
                Undo = undoCommand;
        }
        #endregion
    }
}
