/*
 * Changes an object's margin alignment and keeps an undo command that restores the previous
 * alignment.
 */
using System.Windows;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
  {
  public class SetMarginCommand : ActionCommandContainer
    {
    readonly PositionedPaintObj expr;
    readonly AlignmentType alignment;
    Point location;

    public SetMarginCommand(PositionedPaintObj expr, AlignmentType alignment)
      : base(ActionCommandType.SetMargin)
      {
      this.expr = expr;
      this.alignment = alignment;
      }

    public override void Execute()
      {
      // The undo is built before the change so it holds the old alignment. If that alignment was
      // None, the object's absolute position is saved, so the undo can put the object back there.
      var undo = new SetMarginCommand(expr, expr.MarginAlignment) { CommandSource = CommandSource };
      if (expr.MarginAlignment == AlignmentType.None)
        undo.location = new Point(expr.AbsX, expr.AbsY);
      expr.MarginAlignment = alignment;
      // None places the top-left corner at the stored location, which only undo instances fill in;
      // any other alignment just marks the position as changed.
      if (alignment == AlignmentType.None)
        expr.LocateAt(location.X, location.Y, DispBoxCorner.TL);
      else
        expr.SetPositionChanged(true);
      expr.SetRenderingChanged(true);
      Status = ActionCommandStatus.Success;
      if (Undo == null)
        Undo = undo;
      }
    }
  }
