/*
 * Drives text-mode editing in a math document: it keeps a text caret and selection inside text
 * items, and handles arrow keys, mouse clicks and drags, character input, delete and backspace.
 * The constructor moves the inherited highlight onto an expression that can be edited as text.
 * Each arrow-key override first lets the current sub-expression handle the key. When the
 * sub-expression does not, the caret moves to a neighbouring term, first among the siblings in the
 * enclosing ExpressionContainer and then by walking the parameter tree of the highlight
 * expression. Selections are pairs of Start and Caret marks applied through UpdateTextHighlight,
 * and edits go through replacement commands followed by a NotifyHighlightChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Works on state held by SymHighlightTextBase: ExprContent (the active math content, with its
    /// HighlightExpression root and current SubExpr), docContent, Caret and ActiveContent.
    /// </summary>
    public class SymHighlightText : SymHighlightTextBase
    {

        #region Constructors
        /// <summary>
        /// Always reports Text, whatever the document's current mode; HighlightRect checks
        /// docContent.EditMode separately.
        /// </summary>
        public override EditType EditMode
        {
            get
            {
                return EditType.Text;
            }
        }

        /// <summary>
        /// If the current sub-expression cannot be in text mode, a replacement is searched
        /// depth-first among its parameters, then up through its parents. A different target either
        /// keeps its existing highlight or gets a fresh collapsed caret at text position 1. In
        /// either case the content's highlight text is moved to it, and the visual highlight is
        /// flagged as changed even when nothing moved.
        /// </summary>
        public SymHighlightText(SymHighlightBase previousHighlight)
            : base(previousHighlight)
        {
            if ((this.ExprContent != null) && (this.ExprContent.SubExpr != null))
            {
                SymExpression expr = this.ExprContent.SubExpr;

                // Children are searched before parents. Neither search returns null as written:
                // the parent search stops at the topmost expression and returns it, so expr may
                // still be an expression that is not text.
                if (!SymExpression.CanBeTextMode(expr))
                    expr = GetFirstChildTextItem(expr) ?? GetFirstParentTextItem(expr);
                    
                // Equal only when the original was already text-capable or when the upward search
                // ended on the original because it is the top expression; in that case the
                // highlight is left as it was.
                if (expr != this.ExprContent.SubExpr)
                {
                    if (expr.DisplayExpr.TextSource != null)
                    {
                        // A part of the highlight already inside expr is kept; otherwise the whole
                        // highlight expression is cleared first, so property 1 ends up only on
                        // expr.
                        if (!expr.MathExpr.HasHighlight())
                        {
                            this.ExprContent.HighlightExpression.MathExpr.ClearHighlight();
                            expr.MathExpr.SetHighlightProperty(1);
                        }

                        // Segment adjustment runs before the text-mode adjustment, so the second
                        // call works on the highlight the first one produced.
                        expr.DisplayExpr.TextSource.AdjustHighlightToSegment(expr.MathExpr);
                        expr.DisplayExpr.TextSource.AdjustHighlightToTextMode(expr.MathExpr);
                    }
                    else
                    {
                        this.ExprContent.SubExpr.ClearHighlight();
                        // The caret sits at the expression's own (empty) location at text position
                        // 1, and the Start mark is copied from it, so the selection is collapsed
                        // to a single caret.
                        HighlightMark firstMark = new HighlightMark(expr.MathExpr, new MathLocation(), 1, MarkType.Caret);
                        HighlightMark secondMark = new HighlightMark(firstMark, MarkType.Start);
                        expr.MathExpr.UpdateTextHighlight(secondMark, firstMark, expr.MathExpr, null);
                    }
                    this.ExprContent.SetHighlightText(expr);
                }
                this.ExprContent.HighlightExpression.SetVisualHighlightChanged();
            }
        }

        /// <summary>
        /// Recursive climb through HighlightExpression.Parent until an IsTextItem ancestor is
        /// found. Reaching the top returns the last expression visited, the topmost one, which need
        /// not be a text item.
        /// </summary>
        private SymExpression? GetFirstParentTextItem(SymExpression subExpr)
        {
            var parentExpr = this.ExprContent.HighlightExpression.Parent(subExpr);

            //-----------------------------------------
            // happens when function is top expression.
            //-----------------------------------------
            if (parentExpr == null)
                return subExpr;

            if (!IsTextItem(parentExpr))
                return GetFirstParentTextItem(parentExpr);

            return parentExpr;
        }

        /// <summary>
        /// Pre-order, depth-first search: each parameter is tested before its own children, and the
        /// first hit wins. For parameters [A(non-text, child B text), C text], A fails, its child B
        /// is found and returned before C is looked at. Returns null when no parameter at any depth
        /// is a text item.
        /// </summary>
        private static SymExpression? GetFirstChildTextItem(SymExpression subExpr)
        {
            foreach (var param in subExpr.DisplayExpr.Parameters)
            {
                if (IsTextItem(param.MExpr))
                {
                    return param.MExpr;
                }

                var child = GetFirstChildTextItem(param.MExpr);
                if (child != null)
                    return child;
            }

            return null;
        }

        /// <summary>
        /// A text item is an expression flagged IsText or a Paragraph region.
        /// </summary>
        private static bool IsTextItem(SymExpression expr)
        {
            return expr.IsText || expr.MathExpr.NameID == NamesRegions.Paragraph;
        }

        private static MathOnlyObj GetTextModeHighlightExpression(MathOnlyObj expr)
        {
            //-------------------------------------------------------------------------------------
            // If this is a contentlist, setting the caret can't work if we select an item in the
            // list so select the first highlightable item in it.
            //-------------------------------------------------------------------------------------
            if (expr.NameID == NamesRegions.ContentList)
            {
                if (expr.ParameterCount > 0)
                {
                    return GetTextModeHighlightExpression(expr.Parameter(1));
                }
            }

            //Skip formatted regions with more than 1 parameter
            //because they are blocked items.
            if (expr.NameID == NamesRegions.FormattedRegion)
            {
                if (expr.ParameterCount == 2)
                {
                    return GetTextModeHighlightExpression(expr.Parameter(2));
                }
            }
            return expr;
        }

        /// <summary>
        /// Selects text between two points, as on a mouse drag, and does nothing unless the
        /// document is in text edit mode. Each point is mapped to the nearest positioned content.
        /// If both map to the same SymExpression, the selection stays inside that expression.
        /// Otherwise a container holding both ends is used, or failing that the outermost container
        /// above the start. Both points are clamped into the chosen object before marks are built.
        /// </summary>
        internal override void HighlightRect(Point startPoint, Point endPoint)
        {
            if (this.docContent.EditMode == EditType.Text)
            {
                //-----------------------------------------
                // get the first positioned content nearest
                // the starting location.
                //-----------------------------------------
                PositionedPaintObj? startContent = this.docContent.GetNearestContent(startPoint);
                if (startContent != null)
                {
                    //-----------------------------------------
                    // get the positioned content nearest the
                    // ending location.
                    //-----------------------------------------
                    PositionedPaintObj? endContent = this.docContent.GetNearestContent(endPoint);

                    //-----------------------------------------------
                    // If both start & end content is the same,
                    // update the highlight information.
                    //-----------------------------------------------
                    if (startContent == endContent)
                    {
                        // Identical start and end content that is not a SymExpression, such as a
                        // container, falls through to the container path below.
                        if (startContent is SymExpression startExpr)
                        {
                            Point newStartPoint = startExpr.GetNearestPointInExpr(startPoint);
                            Point newEndPoint = startExpr.GetNearestPointInExpr(endPoint);
                            UpdateExpressionTextHighlight(newStartPoint, newEndPoint, startExpr);

                            return;
                        }
                    }

                    // When no container above the start reaches the end object, the outermost
                    // container above the start is used, so the selection is clamped to that
                    // container.
                    ExpressionContainer? commonContainer = GetCommonContainer(startContent, endContent) ??
                                                           GetMaxContainer(startContent);

                    if (commonContainer != null)
                    {
                        Point newStartPoint = commonContainer.GetNearestPointInExpr(startPoint);
                        Point newEndPoint = commonContainer.GetNearestPointInExpr(endPoint);
                        HighlightContainerMark? firstMark = commonContainer.BuildContainerMark(newStartPoint, MarkType.Start);
                        HighlightContainerMark? secondMark = commonContainer.BuildContainerMark(newEndPoint, MarkType.Caret);

                        // If either point cannot be turned into a container mark, the highlight is
                        // left unchanged.
                        if (firstMark != null &&
                            secondMark != null)
                        {
                            // A drag made backwards, ending before its start, gives a start mark
                            // located after the caret mark; swapping the variables keeps the
                            // earlier location first in the call below.
                            if (MathLocation.Compare(firstMark.ContainerLocation, secondMark.ContainerLocation) == LocationCompare.GreaterThan)
                            {
                                (firstMark, secondMark) = (secondMark, firstMark);
                            }

                            commonContainer.UpdateTextHighlight(firstMark, secondMark);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Used when both points fall in one expression. The start sub-expression must be found at
        /// text mode or nothing happens. The end sub-expression may be null and is passed to
        /// BuildHighlightMark unchanged. The first mark is forced to Start type before both are
        /// applied on the expression's own MathExpr.
        /// </summary>
        private static void UpdateExpressionTextHighlight(Point startPoint, Point endPoint, SymExpression expr)
        {
            SymExpression? startExpr = expr.GetSubExprAtTextMode(startPoint);
            if (startExpr != null)
            {
                HighlightMark firstMark = expr.BuildHighlightMark(startExpr, startPoint);
                firstMark.WhichMark = MarkType.Start;

                SymExpression? endExpr = expr.GetSubExprAtTextMode(endPoint);
                HighlightMark? secondMark = expr.BuildHighlightMark(endExpr, endPoint);

                expr.MathExpr.UpdateTextHighlight(firstMark, secondMark, expr.MathExpr, null);
            }
        }

        /// <summary>
        /// Starts from startObj if it is a container, else from its parent container, and climbs
        /// parents until one contains endObj. Example: start inside C1, which is nested in C0, and
        /// end elsewhere in C0: C1 fails the Contains test, so C0 is returned. The loop also stops
        /// when the candidate is endObj itself. It yields null once the climb passes the outermost
        /// container.
        /// </summary>
        private static ExpressionContainer? GetCommonContainer(PositionedPaintObj? startObj, PositionedPaintObj endObj)
        {
            ExpressionContainer? rslt = null;
            if (startObj is ExpressionContainer startContainer)
            {
                rslt = startContainer;
            }
            else if (startObj?.ParentObj is ExpressionContainer container)
            {
                rslt = container;
            }

            while (rslt != null &&
                   rslt != endObj)
            {
                if (rslt.Contains(endObj))
                    return rslt;

                rslt = rslt.ParentObj as ExpressionContainer;
            }

            return rslt;
        }
        /// <summary>
        /// Returns the outermost ExpressionContainer reached by climbing ParentObj from the object,
        /// or from its parent if the object is not a container; null if neither is a container.
        /// </summary>
        private static ExpressionContainer? GetMaxContainer(PositionedPaintObj positionedObject)
        {
            ExpressionContainer? rslt = null;
            if (positionedObject is ExpressionContainer container)
            {
                rslt = container;
            }


            if (rslt == null)
                rslt = positionedObject.ParentObj as ExpressionContainer;

            while (rslt != null &&
                   rslt.ParentObj is ExpressionContainer)
                rslt = rslt.ParentObj as ExpressionContainer;

            return rslt;

        }
        /// <summary>
        /// In text mode the caret is always enabled.
        /// </summary>
        protected override void SetCaretEnable()
        {
            this.Caret.Enabled = true;
        }

        /// <summary>
        /// Insertions and deletions of text are skipped. After any other replacement, the highlight
        /// is re-applied from Start and Caret marks built on the highlight expression. It is
        /// limited to text locations collected from the parameter tree, or from the whole
        /// expression when the tree yields none.
        /// </summary>
        protected override void UpdateHighlightOnReplace(DocumentReplaceExpression? replaceCmd)
        {
            //-------------------------------------------------------
            // If no command or a term insertion or deletion, then
            // take no corrective action.
            //-------------------------------------------------------
            if ((replaceCmd == null) ||
                (replaceCmd.Replacement is ExpressionReplacementTextInsert) ||
                (replaceCmd.Replacement is ExpressionReplacementTextDelete))
                return;

            HighlightMark firstMark = new HighlightMark(this.ExprContent.HighlightExpression.MathExpr,
                                                        MarkType.Start,
                                                        true);

            HighlightMark secondMark = new HighlightMark(this.ExprContent.HighlightExpression.MathExpr,
                                                        MarkType.Caret,
                                                        true);

            // ToList materialises the lazy iterator so it can be counted and extended.
            List<MathLocation> textLocations = BuildParameterTextLocations(this.ExprContent.HighlightExpression).ToList();

               if (textLocations.Count == 0)
                textLocations.AddRange(BuildExpressionTextLocations(this.ExprContent.HighlightExpression));

            // The caret's own location is appended when the node at it is a Text node, even if the
            // walks above did not yield it; it may then appear twice.
            if (secondMark.ExprLocation.Get(this.ExprContent.HighlightExpression.MathExpr).NameID == NamesText.Text)
                textLocations.Add(secondMark.ExprLocation);

            UpdateTextHighlighting(firstMark, secondMark, textLocations);
        }

        /// <summary>
        /// Left and Up look backwards, Right and Down look forwards, among container siblings. Any
        /// other key, or a null sub-expression, gives null.
        /// </summary>
        private HighlightContainerMark? GetNextHighlightMark(SymExpression? subExpr, HighlightKey whichHighlight)
        {
            if (subExpr == null)
                return null;

            HighlightContainerMark? appliedMark = null;
            switch (whichHighlight)
            {
                case HighlightKey.Left:
                case HighlightKey.Up:
                    appliedMark = GetLastTextItemBeforeNew(subExpr, whichHighlight);
                    break;

                case HighlightKey.Right:
                case HighlightKey.Down:
                    appliedMark = GetFirstTextItemAfterNew(subExpr, whichHighlight);
                    break;
            }

            return appliedMark;
        }

        /// <summary>
        /// Finds the caret mark for the nearest item before positionedObject within its parent
        /// container. ContainerLocation is a path of indices from that container down to the item.
        /// A previous sibling that is a SymExpression gets a caret at the position
        /// GetNewCaretPosition picks. A previous sibling that is a container is descended to its
        /// last leaf. At index 0 the search repeats one level up, using the container itself.
        /// Returns null at the outermost level, or when the descent ends on an empty container.
        /// </summary>
        private HighlightContainerMark? GetLastTextItemBeforeNew(PositionedPaintObj positionedObject, HighlightKey whichHighlight)
        {
            if (positionedObject.ParentObj is ExpressionContainer container)
            {
                int posInParent = container.IndexOf(positionedObject);

                if (posInParent > 0)
                {
                    PositionedPaintObj newTerm = container[posInParent - 1];

                    // The path begins with the sibling's index in the parent container.
                    MathLocation locationInParent = new MathLocation();
                    locationInParent = locationInParent.Add(posInParent - 1);

                    //---------------------------------------------
                    // If a MathExpression we can get its column
                    // position.
                    //---------------------------------------------
                    if (newTerm is SymExpression expr)
                    {
                        int newPosition = GetNewCaretPosition(expr, whichHighlight);

                        HighlightMark? markMember;
                        // A text source positions the caret inside its text; without one, the
                        // caret sits at the expression's own location.
                        if (expr.DisplayExpr.TextSource != null)
                            markMember = expr.DisplayExpr.TextSource.BuildCaretMark(expr.MathExpr, newPosition);
                        else
                            markMember = new HighlightMark(expr.MathExpr, new MathLocation(), newPosition, MarkType.Caret);

                        return new HighlightContainerMark(MarkType.Caret)
                        {
                            Container = container,
                            ContainerLocation = locationInParent,
                            Expr = markMember.Expr,
                            ExprLocation = markMember.ExprLocation,
                            TextPosition = markMember.TextPosition
                        };
                    }

                    //--------------------------------------------------
                    // The item was a contained container so descend to
                    // the last item in it.
                    //--------------------------------------------------
                    HighlightContainerMark containerMark = new HighlightContainerMark(MarkType.Caret) { Container = container };

                    // For siblings [X, [Y, Z], W] with the current item W at index 2, the previous
                    // sibling is [Y, Z] at index 1. The loop appends index 1 and lands on Z, so
                    // the path is [1, 1]. An empty container stops the loop, and the type test
                    // below then fails.
                    while (newTerm is ExpressionContainer nxtContainer && nxtContainer.Count > 0)
                    {
                        locationInParent = locationInParent.Add(nxtContainer.Count - 1);
                        newTerm = nxtContainer[nxtContainer.Count - 1];
                    }

                    if (newTerm is SymExpression lastItemBefore)
                    {
                        int newPosition1 = GetNewCaretPosition(lastItemBefore, whichHighlight);

                        HighlightMark? markMember1;
                        if (lastItemBefore.DisplayExpr.TextSource != null)
                            markMember1 = lastItemBefore.DisplayExpr.TextSource.BuildCaretMark(lastItemBefore.MathExpr, newPosition1);
                        else
                            markMember1 = new HighlightMark(lastItemBefore.MathExpr, new MathLocation(), newPosition1, MarkType.Caret);

                        containerMark.Container = container;
                        containerMark.ContainerLocation = locationInParent;
                        containerMark.Expr = markMember1.Expr;
                        containerMark.ExprLocation = markMember1.ExprLocation;
                        containerMark.TextPosition = markMember1.TextPosition;
                        return containerMark;
                    }
                }
                else
                {
                    ///The item just before this one was the begining of this contaner
                    ///so we need to find the last text expression that appears before
                    ///this container.
                       return GetLastTextItemBeforeNew(container, whichHighlight);
                }

            }

            return null;
        }


        /// <summary>
        /// Mirror of GetLastTextItemBeforeNew that looks forwards: the next sibling, the first leaf
        /// of a sibling container, or, after the last sibling, the first item after the parent
        /// container. The caret position still comes from GetNewCaretPosition for the key pressed.
        /// </summary>
        private HighlightContainerMark? GetFirstTextItemAfterNew(PositionedPaintObj positionedObject, HighlightKey whichHighlight)
        {
            if (positionedObject.ParentObj is ExpressionContainer container)
            {
                int posInParent = container.IndexOf(positionedObject);
                // A next sibling exists only if the count exceeds the next index. With 3 items,
                // position 1 moves to index 2, while position 2 falls to the outward search.
                if (container.Count > posInParent + 1)
                {
                    PositionedPaintObj newTerm = container[posInParent + 1];

                    MathLocation loc = new MathLocation();
                    loc = loc.Add(posInParent + 1);

                    //---------------------------------------------
                    // If a MathExpression we can get its column
                    // position.
                    //---------------------------------------------
                    if (newTerm is SymExpression expr)
                    {
                        int newPosition = GetNewCaretPosition(expr, whichHighlight);

                        HighlightMark? markMember;
                        if (expr.DisplayExpr.TextSource != null)
                            markMember = expr.DisplayExpr.TextSource.BuildCaretMark(expr.MathExpr, newPosition);
                        else
                            markMember = new HighlightMark(expr.MathExpr, new MathLocation(), newPosition, MarkType.Caret);

                        return new HighlightContainerMark(MarkType.Caret)
                        {
                            Container = container,
                            ContainerLocation = loc,
                            Expr = markMember.Expr,
                            ExprLocation = markMember.ExprLocation,
                            TextPosition = markMember.TextPosition
                        };
                    }

                    //--------------------------------------------------
                    // The item was a contained container so descend to
                    // the first item in it.
                    //--------------------------------------------------
                    HighlightContainerMark containerMark = new HighlightContainerMark(MarkType.Caret) { Container = container };

                    // Each level of descent appends index 0, so the path leads to the first leaf
                    // of the nested containers.
                    while (newTerm is ExpressionContainer nxtContainer && nxtContainer.Count > 0)
                    {
                        loc = loc.Add(0);
                        newTerm = nxtContainer[0];
                    }

                    if (newTerm is SymExpression firstItemAfter)
                    {
                        int newPosition1 = GetNewCaretPosition(firstItemAfter, whichHighlight);

                        HighlightMark? markMember1;
                        if (firstItemAfter.DisplayExpr.TextSource != null)
                            markMember1 = firstItemAfter.DisplayExpr.TextSource.BuildCaretMark(firstItemAfter.MathExpr, newPosition1);
                        else
                            markMember1 = new HighlightMark(firstItemAfter.MathExpr, new MathLocation(), newPosition1, MarkType.Caret);

                        containerMark.Container = container;
                        containerMark.ContainerLocation = loc;
                        containerMark.Expr = markMember1.Expr;
                        containerMark.ExprLocation = markMember1.ExprLocation;
                        containerMark.TextPosition = markMember1.TextPosition;
                        return containerMark;
                    }
                }
                else
                {
                    ///The item just after this one was the end of this contaner
                    ///so we need to find the first text expression that appears after
                    ///this container.
                    return GetFirstTextItemAfterNew(container, whichHighlight);
                }
            }
            return null;
        }
        /// <summary>
        /// Simpler forward neighbour lookup. It returns the next sibling SymExpression, or the
        /// first leaf of a sibling container. It does not climb out of the parent container when
        /// subExpr is last, and returns null instead.
        /// </summary>
        internal virtual SymExpression? GetFirstTextItemAfter(SymExpression subExpr)
        {
            if (subExpr.ParentObj is ExpressionContainer container)
            {
                int posInParent = container.IndexOf(subExpr);
                if (container.Count > posInParent + 1)
                {
                    PositionedPaintObj newTerm = container[posInParent + 1];
                    if (newTerm is SymExpression expr)
                        return expr;


                    // Stepping into element 0 of each non-empty container; an empty container ends
                    // the loop and the type test below returns null.
                    while (newTerm is ExpressionContainer nxtContainer && nxtContainer.Count > 0)
                        newTerm = nxtContainer[0];
                    if (newTerm is SymExpression nxtExpr)
                        return nxtExpr;
                }
            }
            return null;
        }

        /// <summary>
        /// Backward counterpart of GetFirstTextItemAfter: the previous sibling, or the last leaf of
        /// a previous sibling container. Returns null when subExpr is first or has no parent
        /// container.
        /// </summary>
        internal virtual SymExpression? GetLastTextItemBefore(SymExpression subExpr)
        {
            if (subExpr.ParentObj is ExpressionContainer container)
            {
                int posInParent = container.IndexOf(subExpr);
                if (posInParent > 0)
                {
                    PositionedPaintObj newTerm = container[posInParent - 1];
                    if (newTerm is SymExpression expr)
                        return expr;


                    while (newTerm is ExpressionContainer nxtContainer && nxtContainer.Count > 0)
                        newTerm = nxtContainer[nxtContainer.Count-1];
                    if (newTerm is SymExpression nxtExpr)
                        return nxtExpr;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns false when there is no active sub-expression. The sub-expression gets the key
        /// first, with Caret.XPos so the column is kept. Only when it returns false does the caret
        /// leave for a neighbouring term through HighlightNewTerm.
        /// </summary>
        protected override bool UpArrowNone()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the top of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.UpArrowNone(Caret.XPos))
            {
                ClearOtherHighlights();
                return true;
            }
            return HighlightNewTerm(HighlightKey.Up);
        }

        /// <summary>
        /// Same flow as UpArrowNone, moving forwards: HighlightNewTerm with Down searches the next
        /// item and places the caret near the top row of the new term.
        /// </summary>
        protected override bool DownArrowNone()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the bottom of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.DownArrowNone(Caret.XPos))
            {
                ClearOtherHighlights();
                return true;
            }
            return HighlightNewTerm(HighlightKey.Down);
        }

        /// <summary>
        /// Unlike the plain arrow, a true result from the sub-expression returns at once without
        /// clearing other highlights. The fallback extends the selection through
        /// ShiftHighlightNewTerm rather than moving a collapsed caret.
        /// </summary>
        protected override bool UpArrowShift()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the top of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.UpArrowShift(Caret.XPos))
            {
                return true;
            }

            return ShiftHighlightNewTerm(HighlightKey.Up);
        }

        /// <summary>
        /// Shift variant of DownArrowNone: the selection is extended forwards into the next term
        /// when the sub-expression does not take the key.
        /// </summary>
        protected override bool DownArrowShift()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the bottom of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.DownArrowShift(Caret.XPos))
            {
                return true;
            }

            return ShiftHighlightNewTerm(HighlightKey.Down);
        }


        /// <summary>
        /// No caret column is passed for horizontal keys; on leaving the sub-expression, the
        /// previous term gets the caret at its text end (see GetNewCaretPosition).
        /// </summary>
        protected override bool LeftArrowNone()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the left of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.LeftArrowNone())
            {
                ClearOtherHighlights();
                return true;
            }
            return HighlightNewTerm(HighlightKey.Left);
        }

        /// <summary>
        /// On leaving the sub-expression, the next term gets the caret at position 0, because
        /// GetNewCaretPosition has no Right case.
        /// </summary>
        protected override bool RightArrowNone()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the left of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.RightArrowNone())
            {
                ClearOtherHighlights();
                return true;
            }
            return HighlightNewTerm(HighlightKey.Right);
        }

        /// <summary>
        /// Shift variant of LeftArrowNone: the selection is extended backwards when the
        /// sub-expression reports nothing left to handle.
        /// </summary>
        protected override bool LeftArrowShift()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the left of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.LeftArrowShift())
                return true;

            return ShiftHighlightNewTerm(HighlightKey.Left);
        }

        /// <summary>
        /// Shift variant of RightArrowNone: the selection is extended forwards into the next term.
        /// </summary>
        protected override bool RightArrowShift()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the left of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.RightArrowShift())
                return true;

            return ShiftHighlightNewTerm(HighlightKey.Right);
        }


        /// <summary>
        /// Differs from LeftArrowNone only in the sub-expression call; once the sub-expression
        /// returns false, the move to the previous term is the same as for a plain Left.
        /// </summary>
        protected override bool LeftArrowCtrl()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the left of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.LeftArrowCtrl())
            {
                ClearOtherHighlights();
                return true;
            }

            return HighlightNewTerm(HighlightKey.Left);
        }

        /// <summary>
        /// Differs from RightArrowNone only in the sub-expression call; the fallback move to the
        /// next term is the same.
        /// </summary>
        protected override bool RightArrowCtrl()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the left of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.RightArrowCtrl())
            {
                ClearOtherHighlights();
                return true;
            }

            return HighlightNewTerm(HighlightKey.Right);
        }


        /// <summary>
        /// Differs from LeftArrowShift only in the sub-expression call; the fallback selection
        /// extension is the same.
        /// </summary>
        protected override bool LeftArrowCtrlShift()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the left of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.LeftArrowCtrlShift())
                return true;

            return ShiftHighlightNewTerm(HighlightKey.Left);
        }

        /// <summary>
        /// Differs from RightArrowShift only in the sub-expression call; the fallback selection
        /// extension is the same.
        /// </summary>
        protected override bool RightArrowCtrlShift()
        {
            if ((this.ExprContent == null) || (this.ExprContent.SubExpr == null))
                return false;

            //-------------------------------------------------
            // If at the left of the expression, clear highlight
            // and indicate there are no more characters to
            // the left.
            //-------------------------------------------------
            if (this.ExprContent.SubExpr.RightArrowCtrlShift())
                return true;

            return ShiftHighlightNewTerm(HighlightKey.Right);
        }

        /// <summary>
        /// Chooses the caret position in a term just entered. Left puts the caret at the text end,
        /// for example 3 for display text "abc", or at 1 when there is no text source or it does
        /// not position the caret as text. Up and Down keep Caret.XPos and probe the new term's
        /// bottom or top pixel row. Right, and any other key, falls through to 0.
        /// </summary>
        private int GetNewCaretPosition(SymExpression newSubExpr, HighlightKey whichHighlight)
        {
            switch (whichHighlight)
            {
                case HighlightKey.Left:

                    ///TextSource.PositionCaretAsText will be false for super and subscripts.
                    if (newSubExpr.DisplayExpr.TextSource == null ||
                        !newSubExpr.DisplayExpr.TextSource.PositionCaretAsText)
                        return 1;

                    return newSubExpr.DisplayExpr.TextSource.DisplayText.Length;

                case HighlightKey.Up:
                    
                    // For a term with AbsY 100 and YSize 20, Up probes y = 119 (bottom row) and
                    // Down probes y = 101 (just inside the top).
                    Point lastCharPoint = new Point(Caret.XPos, newSubExpr.DisplayExpr.AbsY + newSubExpr.DisplayExpr.YSize - 1);
                    return newSubExpr.GetCaretPosition(lastCharPoint);

                case HighlightKey.Down:

                    Point firstCharPoint = new Point(Caret.XPos, newSubExpr.DisplayExpr.AbsY+1);
                    return newSubExpr.GetCaretPosition(firstCharPoint);
            }
            return 0;
        }

        /// <summary>
        /// Follows a container path index by index, so every step but the last must land on an
        /// ExpressionContainer, or an exception is thrown. An empty path returns the container
        /// itself, which gives null unless it is also a SymExpression.
        /// </summary>
        private static SymExpression? GetExpression(ExpressionContainer container, MathLocation containerLocation)
        {
            PositionedPaintObj parentObj = container;
            for (int i = 0;i < containerLocation.Count;i++)
            {
                int objIndex = containerLocation[i];
                if (parentObj is ExpressionContainer nxtContainer)
                    parentObj = nxtContainer[objIndex];
                else
                    throw new Exception("Invalid container location");
            }

            return parentObj as SymExpression;
        }

        /// <summary>
        /// Moves a collapsed caret to the neighbouring term. The container-sibling search is tried
        /// first: its mark is applied to the container, then resolved to the expression it points
        /// at, whose own content gets the same marks and the highlight text. If no mark is found,
        /// or the path does not resolve to a SymExpression, the parameter-tree search in
        /// HighlightNewTermExpr is used. In the second case the container highlight has already
        /// been updated.
        /// </summary>
        private bool HighlightNewTerm(HighlightKey whichKey)
        {

            HighlightContainerMark? appliedMark = GetNextHighlightMark(this.ExprContent.SubExpr, whichKey);

            if ( appliedMark != null)
            {
                // The Start mark copies the applied caret mark, so the selection has zero width.
                HighlightContainerMark startMark = new HighlightContainerMark(appliedMark, MarkType.Start);
                appliedMark.Container.UpdateTextHighlight(startMark, appliedMark);

                SymExpression? dispExpr = GetExpression(appliedMark.Container, appliedMark.ContainerLocation);
                if (dispExpr != null)
                {
                    MathExpressionContent exprContent = this.docContent.GetExpressionContent(dispExpr);

                    MathOnlyObj expr = exprContent.HighlightExpression.MathExpr;
                    expr.UpdateTextHighlight(startMark, appliedMark, expr, null);
                    exprContent.SetHighlightText(dispExpr);
                    return true;
                }
            }

            return HighlightNewTermExpr(whichKey);

        }

        /// <summary>
        /// Extends the selection into the neighbouring term instead of moving a collapsed caret.
        /// The container's existing Start mark is kept as the anchor when it has one, and the two
        /// marks are ordered by container location before they are applied. Only the container
        /// highlight is updated here. Falls back to ShiftHighlightNewTermExpr when no sibling mark
        /// is found.
        /// </summary>
        private bool ShiftHighlightNewTerm(HighlightKey whichKey)
        {
            HighlightContainerMark? appliedMark = GetNextHighlightMark(this.ExprContent.SubExpr, whichKey);

            if (appliedMark != null)
            {
                //------------------------------------------------------
                // If this container already has a mark use that
                // rather than the newly created one as we only want
                // the one that was actually applied to this container.
                //------------------------------------------------------
                HighlightContainerMark? startMark = HighlightContainerMark.GetContainerMark(appliedMark.Container, MarkType.Start) ?? new HighlightContainerMark(appliedMark, MarkType.Start);

                //------------------------------------------------------
                // Set the correct mark type depending on the mark type
                // of the other mark.
                //------------------------------------------------------
                HighlightContainerMark? firstMark = startMark;
                HighlightContainerMark? secondMark = appliedMark;
                // After the swap, the mark with the earlier location is passed first, whichever
                // end the anchor is.
                if (HighlightContainerMark.CompareContainers(firstMark, secondMark) == LocationCompare.GreaterThan)
                {
                    firstMark = appliedMark;
                    secondMark = startMark;
                }

                appliedMark.Container.UpdateTextHighlight(firstMark, secondMark);

                return true;
            }

            return ShiftHighlightNewTermExpr(whichKey);
        }

        /// <summary>
        /// Parameter-tree fallback for a plain arrow move. It finds the neighbouring text
        /// expression, builds a caret mark in it and rebases the mark onto the root highlight
        /// expression with ShiftLocation. It then applies a collapsed selection on that root and
        /// marks the content for re-rendering. Returns false when no neighbour exists or no caret
        /// mark can be built, so the key is reported as not handled.
        /// </summary>
        private bool HighlightNewTermExpr(HighlightKey whichKey)
        {

            ///gets the new text item to hightlight wither before or after the current
            ///highlighted item depending on the key that was pressed.
            SymExpression? subExpr = GetRightLeftExprText(this.ExprContent.SubExpr, whichKey);

            ///If a new item was found set the highlight.
            if (subExpr != null)
            {
                int position = GetNewCaretPosition(subExpr, whichKey);

                MathOnlyObj expr = this.ExprContent.HighlightExpression.MathExpr;
                HighlightMark? appliedMark = subExpr.BuildCaretMark(position);
                if (appliedMark != null)
                {

                    ///Makes sure we start highlighting at the same level as the original highlighting.
                    appliedMark = appliedMark.ShiftLocation(expr);

                    HighlightMark firstMark = new HighlightMark(appliedMark, MarkType.Start);
                    expr.UpdateTextHighlight(firstMark, appliedMark, expr, null);
                    this.ExprContent.SetHighlightText(subExpr);
                    this.ExprContent.SetRenderingChanged(true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shift counterpart of HighlightNewTermExpr. The Start mark is built from the root
        /// expression rather than copied from the new caret, so the selection runs from there to
        /// the new caret. It is restricted to the text locations collected from the parameter tree,
        /// or from the whole expression when the tree yields none.
        /// </summary>
        private bool ShiftHighlightNewTermExpr(HighlightKey whichKey)
        {
            ///gets the new text item to hightlight wither before or after the current
            ///highlighted item depending on the key that was pressed.
            SymExpression? subExpr = GetRightLeftExprText(this.ExprContent.SubExpr, whichKey);

            ///If a new item was found set the highlight.
            if (subExpr != null)
            {
                int position = GetNewCaretPosition(subExpr, whichKey);

                MathOnlyObj expr = this.ExprContent.HighlightExpression.MathExpr;
                HighlightMark? appliedMark = subExpr.BuildCaretMark(position);
                if (appliedMark != null)
                {

                    ///Makes sure we start highlighting at the same level as the original highlighting.
                    appliedMark = appliedMark.ShiftLocation(expr);

                    HighlightMark firstMark = new HighlightMark(expr, MarkType.Start, true);
                    List<MathLocation> textLocations = BuildParameterTextLocations(this.ExprContent.HighlightExpression).ToList();

                    if (textLocations.Count == 0)
                        textLocations.AddRange(BuildExpressionTextLocations(this.ExprContent.HighlightExpression));

                    expr.UpdateTextHighlight(firstMark, appliedMark, expr, textLocations);
                    this.ExprContent.SetHighlightText(subExpr);
                    this.ExprContent.SetRenderingChanged(true);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Climbs the parent chain until a neighbour text item is found in the chosen direction.
        /// Each miss retries with the parent of the expression just tried, so the search widens
        /// level by level; reaching the top, where the parent is null, returns null.
        /// </summary>
        private SymExpression? GetRightLeftExprText(SymExpression? subExpr, HighlightKey whichHighlight)
        {

            if (subExpr == null)
                return null;

            SymExpression? appliedExpr = null;
            switch (whichHighlight)
            {
                case HighlightKey.Left:
                case HighlightKey.Up:
                    appliedExpr = GetLastTextItemBeforeExpr(subExpr);
                    break;

                case HighlightKey.Right:
                case HighlightKey.Down:
                    appliedExpr = GetFirstTextItemAfterExpr(subExpr);
                    break;
            }

            if (appliedExpr == null)
                return GetRightLeftExprText(this.ExprContent.HighlightExpression.Parent(subExpr), whichHighlight);

            return appliedExpr;

        }

        /// <summary>
        /// ParamIndex is 1-based, as shown by the range checks here and in
        /// GetLastTextItemBeforeExpr. With 3 parameters, a current index of 2 searches parameter 3
        /// for its first text item. A current index of 3 gives 4, which is out of range, so the
        /// search moves to the item after the parent in its container. The same fallback applies
        /// when parameter 3 has no text inside.
        /// </summary>
        private SymExpression? GetFirstTextItemAfterExpr(SymExpression subExpr)
        {
            SymExpression? parentExpr = this.ExprContent.HighlightExpression.Parent(subExpr);

            //-----------------------------------------
            // happens when function is top expression.
            //-----------------------------------------
            if (parentExpr == null)
            {
                return null;
            }
            ///Get the param index of this expression.
            ParamDispObj param = parentExpr.FindParameter(subExpr.MathExpr);

            int nextIndex = param.ParamIndex + 1;

            if (nextIndex <= parentExpr.DisplayExpr.Parameters.Count())
            {
                SymExpression? nextText = GetFirstTextItem(parentExpr.DisplayExpr.Parameters.First(parameter => parameter.ParamIndex == nextIndex));
                if (nextText != null)
                    return nextText;
            }

            return GetFirstTextItemAfter(parentExpr);

        }

        /// <summary>
        /// Post-order search: a parameter's children are searched before the parameter itself is
        /// tested. A text parameter P with a text child Q therefore yields Q. Returns null for a
        /// null parameter or when nothing in the subtree is text.
        /// </summary>
        private static SymExpression? GetFirstTextItem(ParamDispObj parameter)
        {
            if (parameter == null)
                return null;

            foreach (var param in parameter.MExpr.DisplayExpr.Parameters)
            {
                SymExpression? nextText = GetFirstTextItem(param);
                if (nextText != null)
                    return nextText;
            }

            //-----------------------------------------------
            // If no other text was found, test if this item
            // is a text item.
            //-----------------------------------------------
            if (!parameter.IsText)
                return null;

            return parameter.MExpr;
        }

        /// <summary>
        /// Backward counterpart of GetFirstTextItemAfterExpr. Index 1 gives 0, which skips the
        /// sibling search and goes straight to the item before the parent in its container.
        /// </summary>
        private SymExpression? GetLastTextItemBeforeExpr(SymExpression subExpr)
        {

            SymExpression? parentExpr = this.ExprContent.HighlightExpression.Parent(subExpr);

            //-----------------------------------------
            // happens when function is top expression.
            //-----------------------------------------
            if (parentExpr == null)
            {
                return null;
            }
            ///Get the param index of this expression.
            ParamDispObj param = parentExpr.FindParameter(subExpr.MathExpr);

            int nextIndex = param.ParamIndex - 1;

            if (nextIndex > 0)
            {
                SymExpression? nextText = GetLastTextItem(parentExpr.DisplayExpr.Parameters.FirstOrDefault(parameter => parameter.ParamIndex == nextIndex));
                if (nextText != null)
                    return nextText;
            }
            return GetLastTextItemBefore(parentExpr);

        }

        /// <summary>
        /// Same post-order search as GetFirstTextItem but over parameters in reverse, so the last,
        /// deepest text item is found first.
        /// </summary>
        private static SymExpression? GetLastTextItem(ParamDispObj parameter)
        {
            if (parameter == null)
                return null;

            foreach (var param in parameter.MExpr.DisplayExpr.Parameters.Reverse())
            {
                SymExpression? nextText = GetLastTextItem(param);
                if (nextText != null)
                    return nextText;
            }

            //-----------------------------------------------
            // If no other text was found, test if this item
            // is a text item.
            //-----------------------------------------------
            if (!parameter.IsText)
                return null;

            return parameter.MExpr;
        }

        /// <summary>
        /// Lazy recursive walk yielding text locations. A parameter whose subtree yields any
        /// location contributes only those. A parameter with none contributes its own locations, if
        /// it can be in text mode. An expression without parameters yields nothing, which is why
        /// callers fall back to BuildExpressionTextLocations.
        /// </summary>
        IEnumerable<MathLocation> BuildParameterTextLocations(SymExpression currentExpr)
        {
            foreach (ParamDispObj nxtParam in currentExpr.DisplayExpr.Parameters)
            {
                bool childText = false;
                foreach (MathLocation child in BuildParameterTextLocations(nxtParam.MExpr))
                {
                    childText = true;
                    yield return child;
                }

                if (!childText && SymExpression.CanBeTextMode(nxtParam.MExpr))
                    foreach (MathLocation nxt in BuildExpressionTextLocations(nxtParam.MExpr))
                        yield return nxt;
            }
        }

        /// <summary>
        /// The location is relative to the root highlight expression. A text source expands it into
        /// its own text locations; without one, the expression's single location is yielded.
        /// </summary>
        IEnumerable<MathLocation> BuildExpressionTextLocations(SymExpression currentExpr)
        {

            MathLocation loc = MathLocation.Create(this.ExprContent.HighlightExpression.MathExpr, currentExpr.MathExpr);
            if (currentExpr.DisplayExpr.TextSource != null)
            {
                foreach (MathLocation nxt in currentExpr.DisplayExpr.TextSource.BuildTextLocations(loc))
                {
                    yield return nxt;
                }
            }
            else
            {
                yield return loc;
            }
        }

        /// <summary>
        /// Deletes forwards only when both marks lie in the same expression location. With no
        /// selection, 1 character at the caret is deleted. With a selection, the span between the
        /// marks is deleted: Start 2 and Caret 5 delete 3 characters from position 2. Returns true
        /// only when the replacement is valid and processed, and false otherwise.
        /// </summary>
        protected override bool DeleteNoneDefault()
        {
            if (this.ExprContent != null)
            {
                HighlightMark firstMark = new HighlightMark(this.ExprContent.HighlightExpression.MathExpr, MarkType.Start, true);

                HighlightMark secondMark = new HighlightMark(this.ExprContent.HighlightExpression.MathExpr, MarkType.Caret, true);

                if (firstMark.ExprLocation.IsSameAs(secondMark.ExprLocation))
                {
                    int positionToDelete = 1;
                    int firstTextPosition = secondMark.TextPosition;
                    if (firstMark.TextPosition != secondMark.TextPosition)
                    {
                        positionToDelete = Math.Abs(firstMark.TextPosition - secondMark.TextPosition);
                        firstTextPosition = Math.Min(firstMark.TextPosition, secondMark.TextPosition);
                    }

                    ExpressionReplacement deleteRepl = new ExpressionReplacementTextDelete(this.ExprContent, secondMark.ExprLocation, firstTextPosition, positionToDelete);
                    if (deleteRepl.ValidReplacement)
                    {
                        IActionCommand deleteCmd = this.ExprContent.GetReplaceExprCommand(deleteRepl);
                        this.ExprContent.ProcessCommand(deleteCmd);

                        // The notification asks for the caret X position and the properties to be
                        // refreshed after the edit.
                        this.ExprContent.ProcessCommand(new NotifyHighlightChange(true) {UpdateCaretXPos = true, UpdateProperties = true });

                        return true;
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// Deletes backwards under the same same-location rule as DeleteNoneDefault. Always returns
        /// true, so the key counts as handled even when nothing was deleted. No ValidReplacement
        /// check is made before the command is processed.
        /// </summary>
        protected override bool BackspaceNoneDefault()
        {
            if (this.ExprContent != null)
            {
                HighlightMark firstMark = new HighlightMark(this.ExprContent.HighlightExpression.MathExpr, MarkType.Start, true);

                HighlightMark secondMark = new HighlightMark(this.ExprContent.HighlightExpression.MathExpr, MarkType.Caret, true);

                if (firstMark.ExprLocation.IsSameAs(secondMark.ExprLocation))
                {
                    //------------------------------------------------------------
                    // This is set when there is no highlight meaning to delete -1.
                    //------------------------------------------------------------
                    int positionToDelete = 1;
                    // With no selection, the character before the caret goes: a caret at 4 deletes
                    // position 3. A caret at 0 gives -1, which the guard below rejects.
                    int firstTextPosition = secondMark.TextPosition - 1;

                    //------------------------------------------------------------
                    // In this case there is highlight so remove all selected text.
                    //------------------------------------------------------------
                    if (firstMark.TextPosition != secondMark.TextPosition)
                    {
                        positionToDelete = Math.Abs(firstMark.TextPosition - secondMark.TextPosition);
                        firstTextPosition = Math.Min(firstMark.TextPosition, secondMark.TextPosition);
                    }

                    if (firstTextPosition >= 0)
                    {
                        ExpressionReplacement deleteRepl = new ExpressionReplacementTextDelete(this.ExprContent, secondMark.ExprLocation, firstTextPosition, positionToDelete);
                        IActionCommand deleteCmd = this.ExprContent.GetReplaceExprCommand(deleteRepl);
                        this.ExprContent.ProcessCommand(deleteCmd);

                        this.ExprContent.ProcessCommand(new NotifyHighlightChange(true) {UpdateCaretXPos = true, UpdateProperties = true });
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Offers the typed text to a TextInput GUI command first; a true result means the command
        /// consumed it.
        /// </summary>
        private bool ApplyTextCmd(MathOnlyObj newExpr)
        {
            return ProcessSymCommandNameId(NamesCommands.TextInput, newExpr);
        }

        /// <summary>
        /// Runs only for editable content with an active sub-expression and a gesture not yet
        /// handled, and is timed under "TextInput". The character becomes a text object that is
        /// first offered to a GUI command. Otherwise it is inserted at the caret's location and
        /// text position as a replacement command. The gesture is marked handled even when the
        /// insertion is not valid, so the character is not passed on.
        /// </summary>
        public override void TextInput(ProcessCharGesture processGesture)
        {
            NamedTimer timer = SymTimer.Start("TextInput");

            if ((this.ExprContent != null) &&
                this.ExprContent.Editable &&
                (this.ExprContent.SubExpr != null) &&
                (!processGesture.Handled))
            {
                MathOnlyObj newExpr = MathCommon.NewText(processGesture.Gesture.Character);
                //----------------------------------------------
                // If character was inserted by a GUI command,
                // take no further action.
                //----------------------------------------------

                if (ApplyTextCmd(newExpr))
                {
                    processGesture.Handled = true;
                }
                else
                {
                    //-------------------------------------------------
                    // Create a HighlightMark indicating where the new
                    // character is to be inserted.
                    //-------------------------------------------------
                    HighlightMark insertMark = new HighlightMark(this.ExprContent.HighlightExpression.MathExpr, MarkType.Caret, true);

                    ExpressionReplacement insertRepl = new ExpressionReplacementTextInsert(this.ExprContent, insertMark.ExprLocation, insertMark.TextPosition, processGesture.Gesture.Character);

                    //-------------------------------------------------
                    // If character can be inserted in this highlight,
                    // then create and process the command.
                    //-------------------------------------------------
                    if (insertRepl.ValidReplacement)
                    {
                        DocumentReplaceExpression insertCmd = this.ExprContent.GetReplaceExprCommand(insertRepl);
                        this.ExprContent.ProcessCommand(insertCmd);
                        // Unlike delete and backspace, this notification sets no caret-position or
                        // property refresh flags.
                        this.ExprContent.ProcessCommand(new NotifyHighlightChange(true));
                    }
                    processGesture.Handled = true;
                }
            }

            timer.Stop();
        }

        #region Mouse Handling

        /// <summary>
        /// Does nothing and does not call the base handler.
        /// </summary>
        protected override void MouseLeftDown(ContentClickInfo info)
        {
            return;
        }

        /// <summary>
        /// The caret is enabled only after base handling, and only while there is active math
        /// content.
        /// </summary>
        protected override void MouseLeftUp(ContentClickInfo info)
        {
            base.MouseLeftUp(info);

            if (this.ExprContent != null)
                SetCaretEnable();
        }

        /// <summary>
        /// A click on editable math content places a text caret at the click point. Otherwise, on
        /// editable content, the nearest positioned object becomes active and a zero-size
        /// HighlightRect places the caret. Without one, the document switches to expression mode
        /// and the clicked content is highlighted whole. Both non-math branches send a properties
        /// notification, and the click is always marked handled.
        /// </summary>
        protected override void MouseLeftUpNone(ContentClickInfo info)
        {
            if (info.ClickedContent is MathExpressionContent mathContent && mathContent.Editable)
            {
                ClearHighlight();

                SetHighlightAtPosition(mathContent, info.ScrolledPosition);
            }
            else
            {
                //-------------------------------
                // Otherwise change to expression
                // edit mode.
                //-------------------------------
                ClearHighlight();

                if (info.ClickedContent.Editable)
                {
                    PositionedPaintObj? positionedObject = this.docContent.GetNearestContent(info.ScrolledPosition);

                    if (positionedObject != null)
                    {
                        //--------------------------------------------
                        // This has to be set to the actual object not
                        // the paint objected assigned to it.
                        //--------------------------------------------
                        this.ActiveContent = this.docContent.GetPositionedContent(positionedObject);
                        // The same point passed twice gives a zero-width selection; HighlightRect
                        // acts only if the document is still in text mode.
                        HighlightRect(info.ScrolledPosition, info.ScrolledPosition);
                    }
                    else
                    {
                        //----------------------------------------
                        // make sure the content has been updated.
                        // we can't switch to text mode because
                        // the new item isn't editable in text
                        // mode.
                        //----------------------------------------
                        this.docContent.UpdateEditMode(EditType.Expression, true);
                        // The whole clicked content is highlighted after the mode switch, and then
                        // becomes the active content.
                        info.ClickedContent.SetHighlight();

                        this.ActiveContent = info.ClickedContent;
                    }
                }
                else
                {
                    //----------------------------------------
                    // make sure the content has been updated.
                    //----------------------------------------
                    this.docContent.UpdateEditMode(EditType.Expression, true);
                    info.ClickedContent.SetHighlight();

                    this.ActiveContent = info.ClickedContent;
                }

                this.docContent.ProcessCommand(new NotifyHighlightChange(false) {UpdateProperties = true });
            }

            info.Handled = true;
        }


        /// <summary>
        /// Places a collapsed caret at a point: the text-mode sub-expression under it gets a caret
        /// mark and a Start copy, and becomes the highlight text. If no sub-expression is found, or
        /// no mark can be built for it, the highlight is not changed. Only a successful placement
        /// asks for the caret X position to be refreshed.
        /// </summary>
        private static void SetHighlightAtPosition(MathExpressionContent exprContent, Point position)
        {
            SymExpression? clickedExpr = exprContent.HighlightExpression.GetSubExprAtTextMode(position);
            if (clickedExpr != null)
            {
                //----------------------------------------------
                // Get the best location to place the first &
                // last mark.
                //----------------------------------------------

                HighlightMark? firstMark = exprContent.HighlightExpression.BuildHighlightMark(clickedExpr, position);
                if (firstMark != null)
                {
                    HighlightMark secondMark = new HighlightMark(firstMark, MarkType.Start);

                    clickedExpr.MathExpr.UpdateTextHighlight(secondMark, firstMark, clickedExpr.MathExpr, null);
                    exprContent.SetHighlightText(clickedExpr);
                    exprContent.ProcessCommand(new NotifyHighlightChange(false) {UpdateCaretXPos = true, UpdateProperties = true });
                }
            }
            else
            {
                exprContent.ProcessCommand(new NotifyHighlightChange(false) {UpdateProperties = true});
            }
        }
        /// <summary>
        /// Hit-testing uses expression mode here, not text mode. When the clicked expression can
        /// highlight words and its HighlightWord succeeds, the resulting Start and Caret marks are
        /// read back from the highlight expression and re-applied. The content is then rendered
        /// immediately and the clicked content becomes active. Every other case goes to the base
        /// handler.
        /// </summary>
        protected override void MouseLeftDoubleClick(ContentClickInfo info)
        {
            if ((this.ExprContent != null) && (this.ExprContent.SubExpr != null))
            {
                SymExpression? clickedExpr = this.ExprContent.HighlightExpression.GetSubExprAtExpressionMode(info.ScrolledPosition);

                if (CanHighlightWord(clickedExpr))
                {
                    if (clickedExpr != null && clickedExpr.HighlightWord(Caret))
                    {
                        HighlightMark firstMark = new HighlightMark(this.ExprContent.HighlightExpression.MathExpr, MarkType.Start, true);

                        HighlightMark secondMark = new HighlightMark(this.ExprContent.HighlightExpression.MathExpr, MarkType.Caret, true);

                        UpdateTextHighlighting(firstMark, secondMark, null);
                        this.ExprContent.RenderVisuals(RenderType.Immediate);
                        this.ActiveContent = info.ClickedContent;
                        return;
                    }
                }

                base.MouseLeftDoubleClick(info);
            }
            else
            {
                //------------------------------
                // Highlight multiple characters
                //------------------------------
                base.MouseLeftDoubleClick(info);
            }
        }

        /// <summary>
        /// Word selection needs a text source that is neither a NameDispObj nor a ValueDispObj; a
        /// null expression or one without a text source returns false.
        /// </summary>
        private static bool CanHighlightWord(SymExpression? clickedExpr)
        {
            if (clickedExpr != null && clickedExpr.DisplayExpr.TextSource != null)
            {
                if (clickedExpr.DisplayExpr.TextSource is NameDispObj)
                    return false;

                if (clickedExpr.DisplayExpr.TextSource is ValueDispObj)
                    return false;

                return true;
            }
            return false;

        }


        #endregion
    }
}
#endregion
