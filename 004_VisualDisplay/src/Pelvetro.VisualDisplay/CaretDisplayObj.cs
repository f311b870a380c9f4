/*
 * Draws the text caret as a vertical line and ties it to one owning SymExpression and a character
 * index. Its height comes from the owner's caret size at that index, and its scale comes from the
 * owner's display expression. SetCaretPosition turns the index into a point relative to the owner,
 * scales it, adds the owner's absolute position and then moves the line there. The CaretVisual is
 * reset whenever Enabled, the owner or the position changes. Shutdown drops the visual, which the
 * Enabled setter, SetNewOwner and positioning all use, so it has to be the last call.
 */
using System;
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    public class CaretDisplayObj : PelvetroLineObj
    {
        /// <summary>
        /// Character index passed to the owner's GetCaretSize; SetNewOwner sets it back to 0
        /// whenever a non-null owner is assigned.
        /// </summary>
        private int charPos;
        public SymExpression Owner;
        public double XPos { get; set; }

        private CaretMode caretMode;
        public CaretMode CaretMode
        {
            get => caretMode;
            set
            {
                if (caretMode == value) { return; }

                caretMode = value;
            }
        }

        private bool enabled;

        public bool Enabled
        {
            get => enabled;
            set 
            { 
                enabled = value;
                visual.Reset(enabled);
            }
        }

        private CaretVisual visual;

        public SymVisualBase VisualObject { get { return visual; } }

        public CaretDisplayObj()
        {
            XLength = 0;
            YLength = 18;
            X = 0;
            Y = YLength / 2.0;
            WhichCorner = DispBoxCorner.MM;
            LineType = LineTypes.Solid;

            visual = new CaretVisual(this);
        }

        /// <summary>
        /// Enabled alone does not make the caret show; it also needs an owner.
        /// </summary>
        public bool Showing { get { return Enabled && Owner != null; } }

        public override MathDispObj CloneMe()
        {
            // Each caret is bound to one visual and one owner, so cloning it always throws.
            throw new Exception("Attempt to clone a caret");
        }

        public override void Shutdown()
        {
            // The null check lets Shutdown run more than once without error.
            if (visual != null)
            {
                visual.Shutdown();
                visual.Disconnect();
                visual = null;
            }

            Owner = null;
        }

        public void SetNewOwner(SymExpression textObj)
        {
            if (Owner != textObj)
            {
                Owner = textObj;
                if (Owner != null)
                {
                    // The scale is set before the size, and charPos is reset before
                    // CalculateCaretSize because that method reads charPos.
                    SetScale(Owner.DisplayExpr.Scale);
                    charPos = 0;
                    CalculateCaretSize();
                }
                
                // The visual is reset even when the owner becomes null; Reset(false) then turns it
                // off.
                visual.Reset(Owner != null);
            }
        }

        public void SetCaretPosition(int charPos)
        {
            this.charPos = charPos;
            // A null owner yields (0,0), and the private overload then does nothing; with owner
            // AbsX 100, a caret X of 10 and scale 1.5, the caret lands at X 115.
            Point pos = GetCaretPositionFromCharacter(Owner, charPos);
            SetCaretPosition(pos);
        }

        private void SetCaretPosition(Point caretPos)
        {
            if (Owner != null)
            {
                CalculateCaretSize();
                double scale = Owner.DisplayExpr.Scale;
                // The point from GetCaretPositionFromCharacter is in unscaled owner units, so it
                // is multiplied by the scale before it is added to the owner's absolute top-left.
                LocateAt(Owner.AbsX + caretPos.X * scale, Owner.AbsY + caretPos.Y * scale, DispBoxCorner.TL);
                CalcPosition(Owner.DisplayExpr.Scale);
                visual.Reset(true);
            }
        }

        private void CalculateCaretSize()
        {
            YLength = Owner.GetCaretSize(charPos);
            CalculateSize();
        }

        /// <summary>
        /// A text source that positions the caret as text resolves any index. Otherwise index 0 is
        /// the left edge of the display expression, 1 is its right edge (X plus XSize), and every
        /// other index falls back to (0,0).
        /// </summary>
        private static Point GetCaretPositionFromCharacter(SymExpression owner, int charNumber)
        {
            if (owner != null)
            {
                IHighlightTextSource textSource = owner.DisplayExpr.TextSource;
                if (textSource != null && textSource.PositionCaretAsText)
                {
                    return textSource.GetCaretPosFromCharacter(charNumber);
                }
                if (charNumber == 0)
                {
                    return new Point(owner.DisplayExpr.X, owner.DisplayExpr.Y);
                }
                if (charNumber == 1)
                {
                    return new Point(owner.DisplayExpr.X + owner.DisplayExpr.XSize, owner.DisplayExpr.Y);
                }
            }

            return new Point();
        }                
    }
}
