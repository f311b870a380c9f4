/*
 * Drives text-mode editing of a document's math expressions. It places and moves a text caret,
 * builds selections from mouse drags, and turns typed characters, Delete and Backspace into
 * replace commands. On construction it moves the current sub-expression onto a text-capable one,
 * searching descendants first and then ancestors. Arrow keys first let the current sub-expression
 * move within itself; when it cannot, navigation tries neighbouring items of the enclosing
 * ExpressionContainer and then neighbouring parameters in the expression tree. Highlights are
 * usually given as an ExprInputMarker mark and a TextPointer mark; when both sit at the same spot
 * the result is a plain caret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Zenlavik.Engine;
using Zenlavik.DataController;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    /// <summary>
    /// The highlight on the UI for TextMode
    /// </summary>
    public class PelvetroHighlightText : SymHighlightTextBase
    {
        /// <summary>
        /// Mode edit type
        /// </summary>
        public override EditType EditMode { get { return EditType.Text; } }

        /// <summary>
        /// constructors with previous highlight element
        /// </summary>
        /// <param name="previousHighlight">previous highlight element</param>
        public PelvetroHighlightText(SymHighlightBase previousHighlight)
            :
            base(previousHighlight)
        {
            // Nothing is adjusted when there is no content or no current sub-expression, and the
            // visual-change flag at the end is also only raised inside this branch.
            if ((ExprContent != null) && (ExprContent.SubExpr != null))
            {
                SymExpression subExpr = ExprContent.SubExpr;
                // A sub-expression that cannot take text mode is replaced by the first text item
                // found depth-first among its children, or failing that by the nearest text
                // ancestor. GetFirstParentTextItem never returns null: at the root it hands back
                // the topmost expression it reached.
                if (!SymExpression.CanBeTextMode(subExpr))
                {
                    subExpr = GetFirstChildTextItem(subExpr) ?? GetFirstParentTextItem(subExpr);
                }

                // Only a changed sub-expression needs its highlight moved; an unchanged one keeps
                // its highlight and is just flagged for redraw below.
                if (subExpr != ExprContent.SubExpr)
                {
                    //  Clear existing MathExpression highlight when using a new text-source expression
                    if (subExpr.DisplayExpr.TextSource != null)
                    {
                        // A target that already has a highlight keeps it. Otherwise the old
                        // highlight is cleared from the whole highlight expression and the target
                        // gets its own highlight property set. The text source then adjusts the
                        // highlight to a segment first and to text mode second.
                        if (!subExpr.MathExpr.HasHighlight())
                        {
                            ExprContent.HighlightExpression.MathExpr.ClearHighlight();
                            subExpr.MathExpr.SetHighlightProperty(1);
                        }
                        subExpr.DisplayExpr.TextSource.AdjustHighlightToSegment(subExpr.MathExpr);
                        subExpr.DisplayExpr.TextSource.AdjustHighlightToTextMode(subExpr.MathExpr);
                    }
                    else
                    {
                        //  Clear the existing expression MathExpression highlight when using a new MathExpression
                        ExprContent.SubExpr.ClearHighlight();

                        //  For a single element
                        HighlightMark leftMark = new HighlightMark(subExpr.MathExpr, new MathLocation(), 1, MarkType.TextPointer);
                        // Without a text source the caret collapses onto the expression itself:
                        // the left mark is a TextPointer at text position 1 of an empty location,
                        // and the right mark copies it as the ExprInputMarker, so both ends
                        // coincide.
                        HighlightMark rightMark = new HighlightMark(leftMark, MarkType.ExprInputMarker);

                        // The ExprInputMarker mark is passed first and the TextPointer mark
                        // second, the same order used by the other collapsed-caret updates below.
                        subExpr.MathExpr.UpdateTextHighlight(rightMark, leftMark, subExpr.MathExpr);
                    }
                    // Both branches switch the content's current sub-expression to the chosen text
                    // item, so later arrow keys and typing start from it.
                    ExprContent.SetHighlightText(subExpr);
                }
                // Raised even when the sub-expression was already text-capable, so the existing
                // highlight is redrawn in text mode.
                ExprContent.HighlightExpression.SetVisualHighlightChanged();
            }
        }

        /// <summary>
        /// Climbs Parent links of the highlight expression recursively until an ancestor passes
        /// IsTextItem. For example, starting at X, with a non-text parent Y and a Paragraph
        /// grandparent, it returns the Paragraph. With no text ancestor, the root expression is
        /// returned.
        /// </summary>
        private SymExpression GetFirstParentTextItem(SymExpression subExpr)
        {
            SymExpression parentExpression = ExprContent.HighlightExpression.Parent(subExpr);
            if (parentExpression == null)
            {
                return subExpr;
            }

            if (!IsTextItem(parentExpression))
            {
                return GetFirstParentTextItem(parentExpression);
            }

            return parentExpression;
        }

        /// <summary>
        /// Searches depth-first in parameter order, testing each parameter before its own
        /// descendants, and the first hit anywhere wins. Returns null when no descendant qualifies,
        /// which lets the constructor fall back to ancestors.
        /// </summary>
        private SymExpression GetFirstChildTextItem(SymExpression subExpr)
        {
            foreach (var parameter in subExpr.DisplayExpr.Parameters)
            {
                if (IsTextItem(parameter.MExpr))
                {
                    return parameter.MExpr;
                }

                var childExpr = GetFirstChildTextItem(parameter.MExpr);
                if (childExpr != null)
                {
                    return childExpr;
                }
            }

            return null;
        }

        private bool IsTextItem(SymExpression expr)
        {
            // An expression counts as a text item when it is text itself or when its MathExpr is a
            // Paragraph region.
            return expr.IsText || expr.MathExpr.NameID == NamesRegions.Paragraph;
        }

        /// <summary>
        /// Returns the base MathOnlyObjs for the TextMode.
        /// If the expression is plural, return the first MathOnlyObj.
        /// If the formatted region has two parameters, then return the second.
        /// </summary>
        /// <param name="expr">Any MathOnlyObj object</param>
        /// <returns>The MathOnlyObj to be highlighted</returns>
        private  MathOnlyObj GetTextModeHighlightExpression(MathOnlyObj expr)
        {
            // Unwraps recursively: a ContentList descends into its first parameter, and a
            // FormattedRegion with exactly two parameters descends into its second. Anything else,
            // including an empty ContentList or a FormattedRegion with another count, is returned
            // as is. For ContentList(FormattedRegion(a, b), c) the result is b.
            if (expr.NameID == NamesRegions.ContentList)
            {
                if(expr.ParameterCount > 0)
                {
                    return GetTextModeHighlightExpression(expr.Parameter(1));
                }
            }
            else if (expr.NameID == NamesRegions.FormattedRegion)
            {
                if(expr.ParameterCount == 2)
                {
                    return GetTextModeHighlightExpression(expr.Parameter(2));
                }
            }
            return expr;
        }

        #region HighlightRect
        /// <summary>
        /// Acts only in text edit mode. When both points land on the same SymExpression, the
        /// selection stays inside that expression. Otherwise it is built on an ExpressionContainer:
        /// the nearest one holding both ends, or, if none does, the outermost container above the
        /// start object.
        /// </summary>
        internal override void HighlightRect(Point startPoint, Point endPoint)
        {
            if (docContent.EditMode == EditType.Text)
            {
                PositionedPaintObj startObj = docContent.GetNearestContent(startPoint);
                // Returns quietly when nothing lies near the start point.
                if (startObj != null)
                {
                    PositionedPaintObj endObj = docContent.GetNearestContent(endPoint);
                    if(startObj == endObj)
                    {
                        if(startObj is SymExpression expr)
                        {
                            Point startPos = expr.GetNearestPointInExpr(startPoint);
                            Point endPos = expr.GetNearestPointInExpr(endPoint);
                            UpdateExpressionTextHighlight(startPos, endPos, expr);
                            return;
                        }
                    }
                    // A null result means the start object has no container above it, and then
                    // nothing is highlighted.
                    ExpressionContainer exprContainer = (GetCommonContainer(startObj, endObj) ?? GetMaxContainer(startObj));
                    if (exprContainer != null)
                    {
                        // Both points are mapped to the nearest point in the container before the
                        // marks are built from them.
                        Point containerStartPos = exprContainer.GetNearestPointInExpr(startPoint);
                        Point containerEndPos = exprContainer.GetNearestPointInExpr(endPoint);

                        // The start mark is the anchor (ExprInputMarker) and the end mark is the
                        // caret (TextPointer); if either cannot be built, the highlight is left
                        // unchanged.
                        HighlightContainerMark startMark = exprContainer.BuildContainerMark(containerStartPos, MarkType.ExprInputMarker);
                        HighlightContainerMark endMark = exprContainer.BuildContainerMark(containerEndPos, MarkType.TextPointer);

                        if (startMark != null && endMark != null)
                        {
                            // Marks are ordered by container location, so the first one passed to
                            // UpdateTextHighlight never lies after the second. For example,
                            // dragging from location [3] back to [1] swaps them, and their mark
                            // types travel with them.
                            if (MathLocation.Compare(startMark.ContainerLocation, endMark.ContainerLocation) == LocationCompare.GreaterThan)
                            {
                                // switch marks
                                HighlightContainerMark tempMark = startMark;
                                startMark = endMark;
                                endMark = tempMark;
                            }

                            exprContainer.UpdateTextHighlight(startMark, endMark);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Colors the text highlight for the selected expression
        /// </summary>
        /// <param name="startPoint">Located mouse point for the left highlight point</param>
        /// <param name="endPoint">Located mouse point for the right highlight point</param>
        /// <param name="expr">The selected expression</param>
        private void UpdateExpressionTextHighlight(Point startPoint, Point endPoint, SymExpression expr)
        {
            // Resolves the sub-expression under each point; with none at the start point nothing
            // changes. The start mark is forced to ExprInputMarker so it acts as anchor, while the
            // end mark keeps whatever type BuildHighlightMark gave it.
            SymExpression startExpr = expr.GetSubExprAtTextMode(startPoint);
            if (startExpr != null)
            {
                HighlightMark startHighlightMark = expr.BuildHighlightMark(startExpr, startPoint);
                startHighlightMark.WhichMark = MarkType.ExprInputMarker;

                SymExpression endExpr = expr.GetSubExprAtTextMode(endPoint);
                HighlightMark endHighlightMark = expr.BuildHighlightMark(endExpr, endPoint);

                // Both marks are built relative to expr, and the range is applied on expr's own
                // MathExpr.
                expr.MathExpr.UpdateTextHighlight(startHighlightMark, endHighlightMark, expr.MathExpr);
            }
        }

        /// <summary>
        /// Starts from the start object if it is a container, otherwise from its parent, and walks
        /// outward through ParentObj. It stops at the first container that equals or contains the
        /// end object. Returns null when the start has no container or no ancestor container holds
        /// the end.
        /// </summary>
        private ExpressionContainer GetCommonContainer(PositionedPaintObj startObj, PositionedPaintObj endObj)
        {
            ExpressionContainer exprContainer = null;
            ExpressionContainer container = startObj as ExpressionContainer;
            if (container != null)
            {
                exprContainer = container;
            }
            else if (startObj.ParentObj is ExpressionContainer paintObj)
            {
                exprContainer = paintObj;
            }
            while (exprContainer != null)
            {
                if (exprContainer == endObj ||
                    exprContainer.Contains(endObj))
                {
                    return exprContainer;
                }
                exprContainer = exprContainer.ParentObj as ExpressionContainer;
            }

            // Only reached once the loop has run out of containers, so exprContainer is null here.
            return exprContainer;
        }

        /// <summary>
        /// Returns the outermost ExpressionContainer in the unbroken chain of container parents,
        /// starting from the object itself or its parent. It stops at the first parent that is not
        /// a container, and returns null when neither the object nor its parent is one.
        /// </summary>
        private ExpressionContainer GetMaxContainer(PositionedPaintObj positionedObject)
        {
            ExpressionContainer completeContainer = null;
            ExpressionContainer container = positionedObject as ExpressionContainer;
            if (container != null)
            {
                completeContainer = container;
            }
            else
            {
                completeContainer = positionedObject.ParentObj as ExpressionContainer;
            }
            while (completeContainer != null && 
                   completeContainer.ParentObj is ExpressionContainer exprObj)
            {
                completeContainer = exprObj;
            }
            return completeContainer;
        }
        #endregion HighlightRect


        protected override void SetCaretEnable()
        {
            // In text mode the caret is switched on unconditionally.
            Caret.Enabled = true;
        }

        protected override void UpdateHighlightOnReplace(DocumentReplaceExpression replaceCmd)
        {
            // Null commands and text insert or delete replacements return at once without touching
            // the highlight.
            if (replaceCmd == null ||
                replaceCmd.Replacement is ExpressionReplacementTextInsert ||
                replaceCmd.Replacement is ExpressionReplacementTextDelete)
            {
                return;
            }
            // For other replacements the current anchor and caret are read back from the highlight
            // expression. They are then reapplied over the text locations of its parameters,
            // falling back to the locations of the whole expression when no parameter yields any.
            HighlightMark leftMark = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.ExprInputMarker, true);
            HighlightMark rightMark = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.TextPointer, true);
            List<MathLocation> textLocations = BuildParameterTextLocations(ExprContent.HighlightExpression).ToList();
            if(textLocations.Count == 0)
            {
                textLocations.AddRange(BuildExpressionTextLocations(ExprContent.HighlightExpression));
            }

            // The caret's own location is appended when it points at a Text node, which may repeat
            // a location already collected.
            if (rightMark.ExprLocation.Get(ExprContent.HighlightExpression.MathExpr).NameID == NamesText.Text)
            {
                textLocations.Add(rightMark.ExprLocation);
            }

            UpdateTextHighlighting(leftMark, rightMark, textLocations);
        }

        #region Container navigation
        /// <summary>
        /// Maps Left and Up to a backward search and Right and Down to a forward one across
        /// container items. A null sub-expression or any other key gives null, which makes callers
        /// fall back to expression-tree navigation.
        /// </summary>
        private HighlightContainerMark GetNextHighlightMark(SymExpression subExpr, HighlightKey whichHighlight)
        {
            if (subExpr == null)
            {
                return null;
            }

            HighlightContainerMark nextMark = null;
            switch (whichHighlight)
            {
                case HighlightKey.Left:
                case HighlightKey.Up:
                    {
                        nextMark = GetLastTextItemBeforeNew(subExpr, whichHighlight);
                        break;
                    }

                case HighlightKey.Right:
                case HighlightKey.Down:
                    {
                        nextMark = GetFirstTextItemAfterNew(subExpr, whichHighlight);
                        break;
                    }
            }
            return nextMark;
        }

        /// <summary>
        /// Finds the text item before the object among ExpressionContainer items. At index zero or
        /// below, the search restarts from the container itself. It therefore climbs until an
        /// earlier sibling exists, or until a container has no container parent, which returns
        /// null.
        /// </summary>
        private HighlightContainerMark GetLastTextItemBeforeNew(PositionedPaintObj positionedObject, HighlightKey whichHighlight)
        {
            ExpressionContainer container = positionedObject.ParentObj as ExpressionContainer;
            if (container == null)
            {
                return null;
            }

            int index = container.IndexOf(positionedObject);
            if (index <= 0)
            {
                //  First item of the container, continue with the container itself
                return GetLastTextItemBeforeNew(container, whichHighlight);
            }

            // containerLocation is relative to the container holding the sibling: it starts at the
            // previous sibling's index and gains one index per nested level. With items [A, G, B],
            // where G holds three items, moving left from B gives location [1, 2] and the last
            // item of G.
            PositionedPaintObj previousObj = container[index - 1];
            MathLocation containerLocation = new MathLocation();
            containerLocation = containerLocation.Add(index - 1);

            SymExpression textExpr = previousObj as SymExpression;
            if (textExpr == null)
            {
                //  Walk down to the last item of nested containers
                while (previousObj is ExpressionContainer childContainer && childContainer.Count > 0)
                {
                    containerLocation = containerLocation.Add(childContainer.Count - 1);
                    previousObj = childContainer[childContainer.Count - 1];
                }
                textExpr = previousObj as SymExpression;
            }

            // Null when the previous item is an empty container or a non-expression object; the
            // search does not skip past such an item.
            if (textExpr == null)
            {
                return null;
            }
            return BuildTextItemMark(container, containerLocation, textExpr, whichHighlight);
        }

        /// <summary>
        /// Mirror of the backward search: at the last item (Count &lt;= index + 1) the search moves
        /// up to the container. Descent follows index 0 at each level, so with items [A, G, B],
        /// where G holds [x, y], moving right from A yields location [1, 0] and x.
        /// </summary>
        private HighlightContainerMark GetFirstTextItemAfterNew(PositionedPaintObj positionedObject, HighlightKey whichHighlight)
        {
            ExpressionContainer container = positionedObject.ParentObj as ExpressionContainer;
            if (container == null)
            {
                return null;
            }

            int index = container.IndexOf(positionedObject);
            if (container.Count <= index + 1)
            {
                //  Last item of the container, continue with the container itself
                return GetFirstTextItemAfterNew(container, whichHighlight);
            }

            PositionedPaintObj nextObj = container[index + 1];
            MathLocation containerLocation = new MathLocation();
            containerLocation = containerLocation.Add(index + 1);

            SymExpression textExpr = nextObj as SymExpression;
            if (textExpr == null)
            {
                //  Walk down to the first item of nested containers
                while (nextObj is ExpressionContainer childContainer && childContainer.Count > 0)
                {
                    containerLocation = containerLocation.Add(0);
                    nextObj = childContainer[0];
                }
                textExpr = nextObj as SymExpression;
            }

            if (textExpr == null)
            {
                return null;
            }
            return BuildTextItemMark(container, containerLocation, textExpr, whichHighlight);
        }

        /// <summary>
        /// Builds the caret mark in the container for the text expression
        /// </summary>
        private HighlightContainerMark BuildTextItemMark(ExpressionContainer container, MathLocation containerLocation, SymExpression textExpr, HighlightKey whichHighlight)
        {
            // The caret position comes from GetNewCaretPosition for the key. A text source builds
            // the caret mark itself; otherwise a TextPointer mark at an empty location on the
            // whole MathExpr is used.
            int caretPosition = GetNewCaretPosition(textExpr, whichHighlight);
            HighlightMark caretMark;
            if (textExpr.DisplayExpr.TextSource != null)
            {
                caretMark = textExpr.DisplayExpr.TextSource.BuildCaretMark(textExpr.MathExpr, caretPosition);
            }
            else
            {
                caretMark = new HighlightMark(textExpr.MathExpr, new MathLocation(), caretPosition, MarkType.TextPointer);
            }

            // The container mark combines the container path with the caret mark's expression,
            // expression location and text position.
            return new HighlightContainerMark(MarkType.TextPointer)
            {
                Container = container,
                ContainerLocation = containerLocation,
                Expr = caretMark.Expr,
                ExprLocation = caretMark.ExprLocation,
                TextPosition = caretMark.TextPosition
            };
        }

        /// <summary>
        /// Looks one level only: it returns the next sibling if that is a SymExpression, otherwise
        /// the first leaf reached by following index 0 through nested containers. Returns null when
        /// subExpr has no container parent or is the last item; unlike GetFirstTextItemAfterNew, it
        /// never climbs to outer containers.
        /// </summary>
        internal virtual SymExpression GetFirstTextItemAfter(SymExpression subExpr)
        {
            ExpressionContainer container = subExpr.ParentObj as ExpressionContainer;
            if (container != null)
            {
                int index = container.IndexOf(subExpr);
                if (container.Count > index + 1)
                {
                    PositionedPaintObj nextObj = container[index + 1];
                    SymExpression nextExpr = nextObj as SymExpression;
                    if (nextExpr != null)
                    {
                        return nextExpr;
                    }

                    while (nextObj is ExpressionContainer childContainer && childContainer.Count > 0)
                    {
                        nextObj = childContainer[0];
                    }
                    return nextObj as SymExpression;
                }
            }
            return null;
        }

        /// <summary>
        /// Mirror of GetFirstTextItemAfter, taking the previous sibling or the last leaf of nested
        /// containers; null at index 0 or without a container parent.
        /// </summary>
        internal virtual SymExpression GetLastTextItemBefore(SymExpression subExpr)
        {
            ExpressionContainer container = subExpr.ParentObj as ExpressionContainer;
            if (container != null)
            {
                int index = container.IndexOf(subExpr);
                if (index > 0)
                {
                    PositionedPaintObj previousObj = container[index - 1];
                    SymExpression previousExpr = previousObj as SymExpression;
                    if (previousExpr != null)
                    {
                        return previousExpr;
                    }

                    while (previousObj is ExpressionContainer childContainer && childContainer.Count > 0)
                    {
                        previousObj = childContainer[childContainer.Count - 1];
                    }
                    return previousObj as SymExpression;
                }
            }
            return null;
        }
        #endregion Container navigation

        #region Highlight movement to right or left
        /// <summary>
        /// Like every arrow handler here, returns false without content or a current
        /// sub-expression. The sub-expression first tries to move within itself, using the caret's
        /// remembered X position for vertical moves. On success other highlights are cleared;
        /// otherwise the caret jumps to the neighbouring text term.
        /// </summary>
        protected override bool UpArrowNone()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.UpArrowNone(Caret.XPos))
            {
                ClearOtherHighlights();
                return true;
            }

            return HighlightNewTerm(HighlightKey.Up);
        }

        /// <summary>
        /// Mirror of UpArrowNone moving down, with the same remembered X position.
        /// </summary>
        protected override bool DownArrowNone()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.DownArrowNone(Caret.XPos))
            {
                ClearOtherHighlights();
                return true;
            }

            return HighlightNewTerm(HighlightKey.Down);
        }

        /// <summary>
        /// Shift variants extend the selection, so other highlights are kept both when the
        /// sub-expression handles the move and when the selection reaches into the next term.
        /// </summary>
        protected override bool UpArrowShift()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.UpArrowShift(Caret.XPos))
            {
                return true;
            }

            return ShiftHighlightNewTerm(HighlightKey.Up);
        }

        /// <summary>
        /// Downward counterpart of UpArrowShift.
        /// </summary>
        protected override bool DownArrowShift()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.DownArrowShift(Caret.XPos))
            {
                return true;
            }

            return ShiftHighlightNewTerm(HighlightKey.Down);
        }

        /// <summary>
        /// Horizontal moves ignore the caret's X position; leaving the sub-expression collapses the
        /// caret onto the previous term.
        /// </summary>
        protected override bool LeftArrowNone()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.LeftArrowNone())
            {
                ClearOtherHighlights();
                return true;
            }

            return HighlightNewTerm(HighlightKey.Left);
        }

        /// <summary>
        /// Rightward counterpart of LeftArrowNone.
        /// </summary>
        protected override bool RightArrowNone()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.RightArrowNone())
            {
                ClearOtherHighlights();
                return true;
            }

            return HighlightNewTerm(HighlightKey.Right);
        }

        /// <summary>
        /// Extends the selection leftward, falling back to the previous term keyed as Left.
        /// </summary>
        protected override bool LeftArrowShift()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.LeftArrowShift())
            {
                return true;
            }

            return ShiftHighlightNewTerm(HighlightKey.Left);
        }

        /// <summary>
        /// Rightward counterpart of LeftArrowShift.
        /// </summary>
        protected override bool RightArrowShift()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.RightArrowShift())
            {
                return true;
            }

            return ShiftHighlightNewTerm(HighlightKey.Right);
        }

        /// <summary>
        /// Ctrl variants differ only in which sub-expression method is tried first; falling out of
        /// the sub-expression behaves like a plain Left, including the caret position at the end of
        /// the new term.
        /// </summary>
        protected override bool LeftArrowCtrl()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.LeftArrowCtrl())
            {
                ClearOtherHighlights();
                return true;
            }

            return HighlightNewTerm(HighlightKey.Left);
        }

        /// <summary>
        /// Rightward counterpart of LeftArrowCtrl.
        /// </summary>
        protected override bool RightArrowCtrl()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.RightArrowCtrl())
            {
                ClearOtherHighlights();
                return true;
            }

            return HighlightNewTerm(HighlightKey.Right);
        }

        /// <summary>
        /// Same fallback as LeftArrowShift once the sub-expression cannot extend the selection
        /// itself.
        /// </summary>
        protected override bool LeftArrowCtrlShift()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.LeftArrowCtrlShift())
            {
                return true;
            }

            return ShiftHighlightNewTerm(HighlightKey.Left);
        }

        /// <summary>
        /// Rightward counterpart of LeftArrowCtrlShift.
        /// </summary>
        protected override bool RightArrowCtrlShift()
        {
            if ((ExprContent == null) ||
                (ExprContent.SubExpr == null))
            {
                return false;
            }

            if (ExprContent.SubExpr.RightArrowCtrlShift())
            {
                return true;
            }

            return ShiftHighlightNewTerm(HighlightKey.Right);
        }

        /// <summary>
        /// Left enters the new term at its end: DisplayText.Length with a text source (5 for a
        /// five-character text), or 1 without one. Up targets the term's bottom pixel row (AbsY +
        /// YSize - 1) and Down its top row plus one (AbsY + 1), both at the remembered caret X so
        /// vertical moves keep their column. Right and any other key fall through to position 0.
        /// </summary>
        private int GetNewCaretPosition(SymExpression newSubExpr, HighlightKey whichHighlight)
        {
            switch (whichHighlight)
            {
                case HighlightKey.Left:
                    {
                        if (newSubExpr.DisplayExpr.TextSource == null)
                        {
                            return 1;
                        }
                        else
                        {
                            return newSubExpr.DisplayExpr.TextSource.DisplayText.Length;
                        }
                    }

                case HighlightKey.Up:
                    {
                        Point newPos = new Point(Caret.XPos, newSubExpr.DisplayExpr.AbsY + newSubExpr.DisplayExpr.YSize - 1);
                        return newSubExpr.GetCaretPosition(newPos);
                    }

                case HighlightKey.Down:
                    {
                        Point newPos = new Point(Caret.XPos, newSubExpr.DisplayExpr.AbsY + 1);
                        return newSubExpr.GetCaretPosition(newPos);
                    }
            }
            return 0;
        }

        /// <summary>
        /// Follows the container location index by index from the container; [1, 0] takes item 1
        /// and then its item 0. Throws when a step meets a non-container, and returns null when the
        /// final object is not a SymExpression.
        /// </summary>
        private SymExpression GetExpression(ExpressionContainer container, MathLocation containerLocation)
        {
            PositionedPaintObj newExpr = container;
            for (int cntr = 0; cntr < containerLocation.Count; ++cntr)
            {
                int index = containerLocation[cntr];
                if (newExpr is ExpressionContainer exprContainer)
                {
                    newExpr = exprContainer[index];
                }
                else
                {
                    throw new Exception("Invalid container location");
                }
            }
            return newExpr as SymExpression;
        }
        /// <summary>
        /// Collapses the caret onto the next term across container items, since the ExprInputMarker
        /// copy of nextMark makes both ends equal. The term's own expression content then gets the
        /// same marks and makes the term its current sub-expression.
        /// </summary>
        private bool HighlightNewTerm(HighlightKey whichKey)
        {
            HighlightContainerMark nextMark = GetNextHighlightMark(ExprContent.SubExpr, whichKey);
            if (nextMark != null)
            {
                HighlightContainerMark exprMark = new HighlightContainerMark(nextMark, MarkType.ExprInputMarker);
                nextMark.Container.UpdateTextHighlight(exprMark, nextMark);

                SymExpression newExpr = GetExpression(nextMark.Container, nextMark.ContainerLocation);
                if (newExpr != null)
                {
                    MathExpressionContent exprContent = docContent.GetExpressionContent(newExpr);
                    MathOnlyObj highlightExpr = exprContent.HighlightExpression.MathExpr;
                    highlightExpr.UpdateTextHighlight(exprMark, nextMark, highlightExpr);
                    exprContent.SetHighlightText(newExpr);
                    return true;
                }
            }
            // Reached when no container neighbour exists or the location does not resolve to a
            // SymExpression; navigation then continues in the expression tree of the current
            // content.
            return HighlightNewTermExpr(whichKey);
        }

        /// <summary>
        /// Extends the selection to the next term. An ExprInputMarker already in the container is
        /// reused as anchor, or one is created at the target. Marks are ordered with
        /// CompareContainers so the earlier goes first; moving left past the anchor swaps them. The
        /// current sub-expression is not changed here.
        /// </summary>
        private bool ShiftHighlightNewTerm(HighlightKey whichKey)
        {
            HighlightContainerMark nextMark = GetNextHighlightMark(ExprContent.SubExpr, whichKey);
            if (nextMark != null)
            {
                //  Use the existing left mark if it exists
                HighlightContainerMark leftHighlightMark = HighlightContainerMark.GetContainerMark(nextMark.Container, MarkType.ExprInputMarker)?? new HighlightContainerMark(nextMark, MarkType.ExprInputMarker);
                HighlightContainerMark startMark = leftHighlightMark;
                HighlightContainerMark endMark = nextMark;
                if (HighlightContainerMark.CompareContainers(startMark, endMark) == LocationCompare.GreaterThan)
                {
                    startMark = nextMark;
                    endMark = leftHighlightMark;
                }
                nextMark.Container.UpdateTextHighlight(startMark, endMark);
                return true;
            }

            return ShiftHighlightNewTermExpr(whichKey);
        }

        /// <summary>
        /// Moves to the neighbouring text item within the highlight expression's tree. The caret
        /// mark is built relative to the new term, then shifted so its location is measured from
        /// the highlight expression, which is where UpdateTextHighlight applies it. Returns false
        /// when no neighbour exists or no caret mark can be built.
        /// </summary>
        private bool HighlightNewTermExpr(HighlightKey whichKey)
        {
            SymExpression newExpr = GetRightLeftExprText(ExprContent.SubExpr, whichKey);
            if (newExpr != null)
            {
                int newPosition = GetNewCaretPosition(newExpr, whichKey);
                MathOnlyObj highlightExpr = ExprContent.HighlightExpression.MathExpr;
                HighlightMark caretMark = newExpr.BuildCaretMark(newPosition);
                if (caretMark != null)
                {
                    caretMark = caretMark.ShiftLocation(highlightExpr);
                    // The anchor copies the caret, collapsing the selection before rendering is
                    // flagged as changed.
                    HighlightMark prevMark = new HighlightMark(caretMark, MarkType.ExprInputMarker);
                    highlightExpr.UpdateTextHighlight(prevMark, caretMark, highlightExpr);
                    ExprContent.SetHighlightText(newExpr);
                    ExprContent.SetRenderingChanged(true);
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Keeps the existing anchor, read back from the highlight expression, and moves only the
        /// caret to the new term.
        /// </summary>
        private bool ShiftHighlightNewTermExpr(HighlightKey whichKey)
        {
            SymExpression newExpr = GetRightLeftExprText(ExprContent.SubExpr, whichKey);
            if (newExpr != null)
            {
                int newPosition = GetNewCaretPosition(newExpr, whichKey);
                MathOnlyObj highlightExpr = ExprContent.HighlightExpression.MathExpr;
                HighlightMark caretMark = newExpr.BuildCaretMark(newPosition);
                if (caretMark != null)
                {
                    caretMark = caretMark.ShiftLocation(highlightExpr);
                    HighlightMark prevMark = new HighlightMark(highlightExpr, MarkType.ExprInputMarker, true);
                    // Text locations of the parameters, or of the whole expression when none are
                    // found, are passed so the range is applied across those text pieces.
                    List<MathLocation> textLocations = BuildParameterTextLocations(ExprContent.HighlightExpression).ToList();
                    if (textLocations.Count == 0)
                    {
                        textLocations.AddRange(BuildExpressionTextLocations(ExprContent.HighlightExpression));
                    }
                    highlightExpr.UpdateTextHighlight(prevMark, caretMark, highlightExpr, textLocations);
                    ExprContent.SetHighlightText(newExpr);
                    ExprContent.SetRenderingChanged(true);
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Searches the parameter tree backward for Left and Up and forward for Right and Down.
        /// </summary>
        private SymExpression GetRightLeftExprText(SymExpression subExpr, HighlightKey whichHighlight)
        {
            if (subExpr == null)
            {
                return null;
            }

            SymExpression nextExpr = null;
            switch (whichHighlight)
            {
                case HighlightKey.Left:
                case HighlightKey.Up:
                    {
                        nextExpr = GetLastTextItemBeforeExpr(subExpr);
                        break;
                    }

                case HighlightKey.Right:
                case HighlightKey.Down:
                    {
                        nextExpr = GetFirstTextItemAfterExpr(subExpr);
                        break;
                    }
            }

            // When the sub-expression has no neighbour at its level, the search repeats from its
            // parent, ending with null once Parent returns null at the root.
            return nextExpr ??
                   //  Get the parent expression, if its the first/last param
                   GetRightLeftExprText(ExprContent.HighlightExpression.Parent(subExpr), whichHighlight);
        }

        private SymExpression GetFirstTextItemAfterExpr(SymExpression subExpr)
        {
            // find first text expression after the current highlighted expr
            SymExpression parentExpr = ExprContent.HighlightExpression.Parent(subExpr);
            if (parentExpr == null)
            {
                return null;
            }
            // Treats ParamIndex values as running from 1 up to the parameter count, so the next
            // index is looked up by value: leaving parameter 2 of a three-parameter expression
            // searches parameter 3.
            ParamDispObj parameter = parentExpr.FindParameter(subExpr.MathExpr);
            var nextIndex = parameter.ParamIndex + 1;
            if (nextIndex <= parentExpr.DisplayExpr.Parameters.Count())
            {
                var nextParameter = parentExpr.DisplayExpr.Parameters.First(p => p.ParamIndex == nextIndex);
                var firstTextItem = GetFirstTextItem(nextParameter);
                if (firstTextItem != null)
                {
                    return firstTextItem;
                }
            }

            // When no later parameter holds text, the container-level GetFirstTextItemAfter is
            // tried on the parent.
            return parentExpr == null ? null : GetFirstTextItemAfter(parentExpr);
        }

        /// <summary>
        /// Depth-first with children first: a parameter's nested parameters are searched before the
        /// parameter itself, and the first text found wins. The parameter's own expression is
        /// returned only if none of its descendants is text.
        /// </summary>
        private SymExpression GetFirstTextItem(ParamDispObj parameter)
        {
            if (parameter == null)
            {
                return null;
            }
            foreach (var item in parameter.MExpr.DisplayExpr.Parameters)
            {
                SymExpression expr = GetFirstTextItem(item);
                if (expr != null)
                {
                    return expr;
                }
            }
            if (parameter.IsText)
            {
                return parameter.MExpr;
            }

            return null;
        }


        private SymExpression GetLastTextItemBeforeExpr(SymExpression subExpr)
        {
            SymExpression parentExpr = ExprContent.HighlightExpression.Parent(subExpr);
            if (parentExpr == null)
            {
                return null;
            }

            ParamDispObj parameter = parentExpr.FindParameter(subExpr.MathExpr);
            // previousIndex must be at least 1, so leaving parameter 1 goes straight to the
            // parent's preceding container item. FirstOrDefault gives null when no parameter has
            // that index, and GetLastTextItem accepts null.
            var previousIndex = parameter.ParamIndex - 1;
            if (previousIndex > 0)
            {
                var parentParameter = parentExpr.DisplayExpr.Parameters.FirstOrDefault(p => p.ParamIndex == previousIndex);
                var lastTextItem = GetLastTextItem(parentParameter);
                if (lastTextItem != null)
                {
                    return lastTextItem;
                }
            }

            return parentExpr == null ? null : GetLastTextItemBefore(parentExpr);
        }

        /// <summary>
        /// Walks nested parameters in reverse so the last text in reading order is found first;
        /// otherwise the same as GetFirstTextItem.
        /// </summary>
        private SymExpression GetLastTextItem(ParamDispObj parameter)
        {
            if (parameter == null)
            {
                return null;
            }
            foreach (var item in parameter.MExpr.DisplayExpr.Parameters.Reverse())
            {
                SymExpression expr = GetLastTextItem(item);
                if (expr != null)
                {
                    return expr;
                }
            }
            if (parameter.IsText)
            {
                return parameter.MExpr;
            }

            return null;
        }
        #endregion Highlight movement to right or left

        /// <summary>
        /// Get all of the parameters that are text
        /// NOTE: This does NOT test for the current expression being text.
        /// A later method checks for itself and processes appropriately.
        /// </summary>
        /// <param name="currentExpr">The expression to start the search</param>
        /// <returns>The locations of all of the text within the parameter</returns>
        private IEnumerable<MathLocation> BuildParameterTextLocations(SymExpression currentExpr)
        {
            // Lazily yields, per parameter in order, the text locations of its descendants. A
            // parameter's own locations are added only when none of its descendants gave any and
            // it can be text mode, so a parameter with text children contributes only those
            // children.
            foreach (var nxtParam in currentExpr.DisplayExpr.Parameters)
            {
                var childText = false;
                foreach (var nxtChild in BuildParameterTextLocations(nxtParam.MExpr))
                {
                    childText = true;
                    yield return nxtChild;
                }

                if (!childText && SymExpression.CanBeTextMode(nxtParam.MExpr))
                {
                    foreach (var textLocation in BuildExpressionTextLocations(nxtParam.MExpr))
                    {
                        yield return textLocation;
                    }
                }
            }
        }

        /// <summary>
        /// Build all of the text locations for the current expression
        /// </summary>
        /// <param name="currentExpr">The expression to build the locations for</param>
        /// <returns>All of the text locations</returns>
        private IEnumerable<MathLocation> BuildExpressionTextLocations(SymExpression currentExpr)
        {
            // The location is the path from the highlight expression's MathExpr down to this
            // expression. A text source expands it into its own text locations; without one, the
            // single path is yielded.
            var paramLoc = MathLocation.Create(ExprContent.HighlightExpression.MathExpr, currentExpr.MathExpr);
            if (currentExpr.DisplayExpr.TextSource != null)
            {
                foreach (var textLocation in currentExpr.DisplayExpr.TextSource.BuildTextLocations(paramLoc))
                {
                    yield return textLocation;
                }
            }
            else
            {
                yield return paramLoc;
            }
        }

        #region Delete or Backspace
        protected override bool DeleteNoneDefault()
        {
            if (ExprContent != null)
            {
                HighlightMark leftMark = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.ExprInputMarker, true);
                HighlightMark rightMark = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.TextPointer, true);

                // Acts only when anchor and caret lie in the same location; otherwise false is
                // returned.
                if (leftMark.ExprLocation.IsSameAs(rightMark.ExprLocation))
                {
                    // Without a selection, one character at the caret is deleted: a caret at 3
                    // deletes index 3. With a selection, the span between the marks goes:
                    // positions 5 and 2 give index 2, length 3.
                    int length = 1;
                    int index = rightMark.TextPosition;
                    if (leftMark.TextPosition != rightMark.TextPosition)
                    {
                        //Default is to process 1 character, but if a selection exists, process all characters selected
                        length = Math.Abs(leftMark.TextPosition - rightMark.TextPosition);
                        index = Math.Min(leftMark.TextPosition, rightMark.TextPosition);
                    }
                    ExpressionReplacementTextDelete textDelete = new ExpressionReplacementTextDelete(this.ExprContent, rightMark.ExprLocation, index, length);
                    // Returns false when the replacement reports itself invalid. After the replace
                    // command, a highlight-change notice updates the caret X position and the
                    // properties.
                    if (textDelete.ValidReplacement)
                    {
                        IActionCommand command = ExprContent.GetReplaceExprCommand(textDelete);
                        ExprContent.ProcessCommand(command);
                        ExprContent.ProcessCommand(new NotifyHighlightChange(true) { UpdateCaretXPos = true, UpdateProperties = true});
                        return true;
                    }
                }
            }
            return false;
        }
        protected override bool BackspaceNoneDefault()
        {
            if (ExprContent != null)
            {
                HighlightMark leftMark = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.ExprInputMarker, true);
                HighlightMark rightMark = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.TextPointer, true);

                if (leftMark.ExprLocation.IsSameAs(rightMark.ExprLocation))
                {
                    int length = 1;
                    // Mirrors DeleteNoneDefault but removes the character before the caret: a
                    // caret at 3 deletes index 2. A selection is handled exactly as in Delete.
                    int index = rightMark.TextPosition - 1;
                    if (leftMark.TextPosition != rightMark.TextPosition)
                    {
                        //Default is to process 1 character, but if a selection exists, process all characters selected
                        length = Math.Abs(leftMark.TextPosition - rightMark.TextPosition);
                        index = Math.Min(leftMark.TextPosition, rightMark.TextPosition);
                    }
                    // At text position 0 with no selection the index is -1 and nothing is deleted.
                    // Validity of the replacement is not checked here, and the method returns true
                    // in every case.
                    if(index >= 0)
                    {
                        ExpressionReplacementTextDelete textDelete = new ExpressionReplacementTextDelete(this.ExprContent, rightMark.ExprLocation, index, length);
                        IActionCommand command = ExprContent.GetReplaceExprCommand(textDelete);
                        ExprContent.ProcessCommand(command);
                        ExprContent.ProcessCommand(new NotifyHighlightChange(true) { UpdateCaretXPos = true, UpdateProperties = true});
                    }
                }
            }
            return true;
        }
        #endregion Delete or Backspace

        #region TextInput
        private bool ApplyTextCmd(MathOnlyObj newExpr)
        {
            // Offers the character as a TextInput command first; TextInput falls back to a direct
            // insert only when this returns false.
            return ProcessSymCommandNameId(Zenlavik.Engine.NamesCommands.TextInput, newExpr);
        }

        public override void TextInput(ProcessCharGesture processGesture)
        {
            NamedTimer timer = SymTimer.Start("TextInput");

            // Acts only on editable content with a current sub-expression and an unhandled
            // gesture; the timer brackets the whole call.
            if ((ExprContent != null) && ExprContent.Editable && ExprContent.SubExpr != null && !processGesture.Handled)
            {
                // The typed character is wrapped as a new text MathOnlyObj for the command path,
                // while the insert fallback uses the raw character.
                MathOnlyObj character = MathCommon.NewText(processGesture.Gesture.Character);
                if (ApplyTextCmd(character))
                {
                    processGesture.Handled = true;
                }
                else
                {
                    HighlightMark rightMark = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.TextPointer, true);
                    // The insert goes at the caret's location and text position. The gesture is
                    // marked handled even when the replacement is invalid and nothing is inserted.
                    ExpressionReplacementTextInsert textReplacement = new ExpressionReplacementTextInsert(this.ExprContent, rightMark.ExprLocation, rightMark.TextPosition, processGesture.Gesture.Character);
                    if (textReplacement.ValidReplacement)
                    {
                        var command = ExprContent.GetReplaceExprCommand(textReplacement);
                         ExprContent.ProcessCommand(command);
                        ExprContent.ProcessCommand(new NotifyHighlightChange(true));
                    }
                    processGesture.Handled = true;
                }
            }

            timer.Stop();
        }
        #endregion TextInput

        #region Mouse events
        protected override void MouseLeftDown(ContentClickInfo info)
        {
            // Only unmodified clicks on editable expression content reset the highlight and place
            // a caret at the click point.
            if (info.Modifiers == ModifierKeys.None)
            {
                MathExpressionContent newExprContent = (info.ClickedContent as MathExpressionContent);
                if (newExprContent != null && newExprContent.Editable)
                {
                    ClearHighlight();
                    SetHighlightAtPosition(newExprContent, info.ScrolledPosition);
                }
            }
        }
        protected override void MouseLeftUp(ContentClickInfo info)
        {
            // After the base handling, the caret is re-enabled whenever content is active.
            base.MouseLeftUp(info);
            if (ExprContent != null)
            {
                SetCaretEnable();
            }
        }
        protected override void MouseLeftUpNone(ContentClickInfo info)
        {
            // Clicks on editable expression content place a caret as in MouseLeftDown. Any other
            // click clears the highlight. On editable content, the nearest positioned object's
            // content becomes active and a zero-width HighlightRect at the click point places the
            // caret. Otherwise the document switches to expression edit mode and the clicked
            // content itself is highlighted.
            MathExpressionContent newExprContent = (info.ClickedContent as MathExpressionContent);
            if (newExprContent != null && newExprContent.Editable)
            {
                ClearHighlight();
                SetHighlightAtPosition(newExprContent, info.ScrolledPosition);
            }
            else
            {
                ClearHighlight();
                if (info.ClickedContent.Editable)
                {
                    PositionedPaintObj pObj = docContent.GetNearestContent(info.ScrolledPosition);
                    if (pObj != null)
                    {
                        ActiveContent = docContent.GetPositionedContent(pObj);
                        HighlightRect(info.ScrolledPosition, info.ScrolledPosition);
                    }
                    else
                    {
                        docContent.UpdateEditMode(EditType.Expression, false, false);
                        info.ClickedContent.SetHighlight();
                        ActiveContent = info.ClickedContent;
                    }
                }
                else
                {
                    docContent.UpdateEditMode(EditType.Expression, false, false);
                    info.ClickedContent.SetHighlight();
                    ActiveContent = info.ClickedContent;
                }
                // A property update is sent only on this non-expression path, because the
                // expression path notifies inside SetHighlightAtPosition. The click is marked
                // handled either way.
                docContent.ProcessCommand(new NotifyHighlightChange() { UpdateProperties = true});
            }
            info.Handled = true;
        }

        private static void SetHighlightAtPosition(MathExpressionContent exprContent, Point position)
        {
            // Builds a collapsed caret at the point from the sub-expression under it, makes that
            // sub-expression current and notifies with a caret X update; with nothing under the
            // point, only properties are refreshed.
            SymExpression highlightSubExpr = exprContent.HighlightExpression.GetSubExprAtTextMode(position);
            if (highlightSubExpr != null)
            {
                HighlightMark leftHighlightMark = exprContent.HighlightExpression.BuildHighlightMark(highlightSubExpr,
                    position);
                HighlightMark rightHighlightMark = new HighlightMark(leftHighlightMark, MarkType.ExprInputMarker);
                exprContent.HighlightExpression.MathExpr.UpdateTextHighlight(rightHighlightMark,
                    leftHighlightMark, exprContent.HighlightExpression.MathExpr);
                exprContent.SetHighlightText(highlightSubExpr);
                exprContent.ProcessCommand(new NotifyHighlightChange() { UpdateCaretXPos = true, UpdateProperties = true });
                return;
            }

            exprContent.ProcessCommand(new NotifyHighlightChange() { UpdateProperties = true});
        }

        /// <summary>
        /// Handles left double-click events
        /// </summary>
        /// <param name="info">Mouse information</param>
        protected override void MouseLeftDoubleClick(ContentClickInfo info)
        {
            // Word selection is tried only with a current sub-expression and an expression-mode
            // hit that passes CanHighlightWord. Every other case, including HighlightWord
            // returning false, goes to the base handling.
            if (ExprContent != null && ExprContent.SubExpr != null)
            {
                var clickedExpr = ExprContent.HighlightExpression.GetSubExprAtExpressionMode(info.ScrolledPosition);

                if(CanHighlightWord(clickedExpr))
                {
                    if (clickedExpr.HighlightWord(Caret))
                    {
                        // The marks left after HighlightWord are read back from the highlight
                        // expression and reapplied with no text-location list, followed by an
                        // immediate render.
                        HighlightMark leftMark = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.ExprInputMarker, true);
                        HighlightMark rightMark = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.TextPointer, true);
                        UpdateTextHighlighting(leftMark, rightMark, null);
                        ExprContent.RenderVisuals(RenderType.Immediate);
                        ActiveContent = info.ClickedContent;
                    }
                    else
                    {
                        base.MouseLeftDoubleClick(info);
                    }
                }
                else
                {
                    base.MouseLeftDoubleClick(info);
                }
            }
            else
            {
                base.MouseLeftDoubleClick(info);
            }
        }

        /// <summary>
        /// Determines if the highlight is in the text highlighting mode
        /// </summary>
        /// <param name="clickedExpr">The selected PelvetroExpression for current highlight</param>
        /// <returns>True if it can be highlighted by word; otherwise false</returns>
        private bool CanHighlightWord(SymExpression clickedExpr)
        {
            // Requires a text source that is not a NameDispObj, so name displays never get word
            // selection.
            return (clickedExpr != null &&
                clickedExpr.DisplayExpr.TextSource != null &&
                !(clickedExpr.DisplayExpr.TextSource is NameDispObj));
        }
        #endregion Mouse events
    }
}
