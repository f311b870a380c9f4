/*
 * Lays out a paragraph of text children and embedded expression children as one wrapped text. It
 * converts caret positions between the paragraph's flat character offsets and a child index plus
 * an offset inside that child. Each ParamDispObj takes one "|" character in the flat text, so
 * offsets count text lengths plus one for each expression. The constructor builds the children and
 * then the DisplayText and formatter that read them. CalculateSize fetches the formatter again,
 * sizes the children and places each expression at the point of its character, using the
 * CharacterPos values that GetTextSegments sets.
 */
namespace Zenlavik.VisualDisplay
{
    using Zenlavik.Engine;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;

    public class ParagraphDispObj : GroupDispBase, IHighlightTextSource, ITextSource
    {
        /// <summary>
        /// Lays out the segments from GetTextSegments. It is replaced from FormatterCache on each
        /// resize and each highlight update, and it is null after Shutdown.
        /// </summary>
        private PelvetroTextFormatter formatter;

        public int MaxWidth { get; private set; }

        public string DisplayText { get; private set; }

        public bool IsActive { get; private set; } = true;

        /// <summary>
        /// Unlike the single-text classes, this reads the formatter directly and needs one to
        /// exist.
        /// </summary>
        public int NumberOfLines { get { return formatter.NumberOfLines; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public ParagraphDispObj(MathOnlyObj renderingExpr, IClassConverter classConverter, PaintObj parentObj)
        {
            ParentObj = parentObj;
            // The width is set before any child is built and depends on AbsX at that moment.
            SetMaxWidth();

            MathOnlyObj mechExpr = renderingExpr.Parameter(1);
            MathOnlyObj renderDefProps = renderingExpr.Parameter(2);

            // A Components object lists several children, which are built in order; any other
            // object becomes the only child.
            if (mechExpr.NameID == NamesRenderingDefinition.Components)
            {
                foreach (MathOnlyObj childExpr in mechExpr)
                {
                    AddChild2List(BuildComponent(childExpr, classConverter));
                }
            }
            else
            {
                AddChild2List(BuildComponent(mechExpr, classConverter));
            }

            // get text properties from render def
            FromRenderingDefinitionProperties(renderDefProps);

            styleSettings.Update(renderingExpr, classConverter);

            // Only the rendering properties feed the style; no mechanism object is passed.
            BuildFormatExpression(GetStyleProperties(null, renderDefProps));

            if (StylesAndClasses == null)
            {
                MathOnlyObj classRenderDef = new MathOnlyObj(NamesStyleSheets.Class);
                classRenderDef.Add(new MathOnlyObj(NamesStyleSheets.Parameters));
                StylesAndClasses = classRenderDef;
            }

            // These are built last because both read the child list.
            DisplayText = BuildDisplayText();
            formatter = new PelvetroTextFormatter(this);
        }

        public ParagraphDispObj(ParagraphDispObj paragraphDispObj) 
            : base(paragraphDispObj)
        {
            // The text and the formatter are rebuilt from the child list rather than copied.
            DisplayText = BuildDisplayText();
            formatter = new PelvetroTextFormatter(this);
        }

        private void SetMaxWidth()
        {
            var margins = GetMargins();
            var effectiveRight = margins.EffectiveMargin(AbsX, AlignmentType.Right);

            // The width runs from AbsX to the effective right margin, is truncated to an integer
            // and is never below 200. For example, AbsX 100 with a margin at 250 gives 200, and
            // with a margin at 700 gives 600. SizeChanged is set only when the value differs.
            int maxWidth = (int)Math.Max(200, effectiveRight - AbsX);
            if (maxWidth != MaxWidth)
            {
                MaxWidth = maxWidth;
                SizeChanged = true;
            }
        }

        public override void Shutdown()
        {
            formatter = null;
            IsActive = false;
            base.Shutdown();
        }

        /// <summary>
        /// If the size was changed, recalculates the size of the object.
        /// </summary>
        public override void CalculateSize()
        {
            if (SizeChanged)
            {
                // The formatter is fetched before the children are sized and placed, because
                // PositionParameters reads caret points and lines from it.
                formatter = FormatterCache.Get(this);

                CalculateChildSizes();

                PositionParameters();

                double xSize = Math.Max(1, formatter.Width * Scale);
                double ySize = Math.Max(1, formatter.Height * Scale);
                defaultSize = new Size(xSize, ySize);

                XSize = defaultSize.Width;
                YSize = defaultSize.Height;

                // Unlike the single-text classes, there is no fallback for a zero-height formatter
                // here.
                THYSize = formatter.CenterLine * Scale;

                // The children were placed by PositionParameters in this step, so the paragraph
                // counts as positioned.
                Positioned = true;
                SizeChanged = false;
            }
        }

        private void PositionParameters()
        {
            foreach (MathDispObj child in childList)
            {
                if (child is ParamDispObj paramExpr)
                {
                    // The expression goes at the caret point of its placeholder character, using
                    // the CharacterPos that GetTextSegments assigned.
                    var caretPos = formatter.GetCaretPosFromCharacter(paramExpr.CharacterPos);
                    int lineNum = formatter.LineNumber(paramExpr.CharacterPos);
                    var line = formatter.GetLine(lineNum);

                    double yPos = caretPos.Y;
                    if (paramExpr.Baseline != null && line != null)
                    {
                        // Aligns the expression's baseline with the line's baseline; for example,
                        // a line baseline of 12, an expression baseline of 8 and a caret Y of 20
                        // give a top of 24.
                        yPos = line.Baseline - paramExpr.Baseline.Value + caretPos.Y;
                    }

                    paramExpr.Move(caretPos.X, yPos, DispBoxCorner.TL);
                }
                // Text children are marked positioned as well, without a move of their own.
                child.Positioned = true;
            }
        }

        public override MathDispObj CloneMe()
        {
            return new ParagraphDispObj(this);
        }

        /// <summary>
        /// Draws the text on the given drawing context.
        /// </summary>
        internal void Draw(DrawingContext dc, Point point)
        {
            formatter.Draw(dc, point);
        }

        internal override void Validate()
        {
        }

        public int LineNumber(int character)
        {
            return formatter.LineNumber(character);
        }

        public PelvetroTextLine GetLine(int lineNum)
        {
            return formatter.GetLine(lineNum);
        }

        public bool UpdateHighlight(MathOnlyObj expr)
        {
            bool updated = false;
            for (int i = 0; i < childList.Count; i++)
            {
                var child = childList[i];
                // Child i pairs with parameter i+1 because expression parameters are numbered from
                // 1. The formatter is fetched again after the loop whether or not any child
                // changed.
                var childExpr = expr.Parameter(i+1);
                if (child is IHighlightTextSource hiText && hiText.UpdateHighlight(childExpr))
                {
                    updated = true;
                }
            }
            // update the formatter to take in to account the updated highlight
            formatter = FormatterCache.Get(this);

            return updated;
        }

        private string BuildDisplayText()
        {
            // The flat text joins each text child's segment text and adds "|" for each expression
            // child; other children add nothing.
            var text = new StringBuilder();
            foreach (var child in childList)
            {
                if (child is TextDispObj textObj)
                {
                    foreach (PelvetroParagraphSegment segment in textObj.GetTextSegments())
                    {
                        if (segment is PelvetroTextSegment segmentText)
                        {
                            text.Append(segmentText.Text);
                        }
                    }
                }
                else if (child is ParamDispObj)
                {
                    text.Append("|");
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Returns a collection of PelvetroParagraphSegments that represent the text in the paragraph object.
        /// </summary>
        /// <returns>An IEnumberator interface that can be used to enumerate the PelvetroParagraphSegments that make up the display text.</returns>
        public IEnumerable<PelvetroParagraphSegment> GetTextSegments()
        {
            // create an enumation of each segment so that we add up the lengths
            // and remember which ones are text and which ones are parameters
            var text = new StringBuilder();
            // Running offset into the flat text; each yielded segment gets it as its Start before
            // the offset advances by that segment's length.
            int startPos = 0;
            foreach (var child in childList)
            {
                if (child is TextDispObj textObj)
                {
                    foreach (PelvetroParagraphSegment segment in textObj.GetTextSegments())
                    {
                        if (segment is PelvetroTextSegment segmentText)
                        {
                            text.Append(segmentText.Text);
                        }
                        // Child segments get paragraph-wide starts, which replace the offsets the
                        // child assigned.
                        segment.Start = startPos;
                        startPos += segment.Length;
                        yield return segment;
                    }
                }
                else if (child is ParamDispObj segmentParam)
                {
                    MathDispObj referenceText = GetReferenceText(segmentParam);
                    if (referenceText != null)
                    {
                        // The expression is aligned to the baseline of the nearest text child when
                        // one exists.
                        segmentParam.SetBaseline(referenceText);
                    }
                    var seg = new PelvetroExpressionSegment(segmentParam) { Start = startPos };
                    // Stored so that PositionParameters can find the character where this
                    // expression sits.
                    segmentParam.CharacterPos = startPos;
                    text.Append("|");
                    startPos += seg.Length;
                    yield return seg;
                }
            }
            // DisplayText is replaced only once the enumeration runs to the end. For example, text
            // children "ab" and "cd" around an expression give "ab|cd", with the expression
            // starting at 2.
            DisplayText = text.ToString();
        }

        /// <summary>
        /// Returns the last text child before the expression; if there is none, the first text
        /// child after it; and null when the paragraph has no text children.
        /// </summary>
        private MathDispObj GetReferenceText(ParamDispObj exprSegment)
        {
            bool found = false;
            MathDispObj retVal = null;
            foreach (var child in childList)
            {
                if (child is TextDispObj)
                {
                    retVal = child;
                    if (!found)
                    {
                        continue;
                    }
                    break;
                }
                else if (child == exprSegment)
                {
                    found = true;
                    if (retVal != null)
                    {
                        break;
                    }
                }
            }
            return retVal;
        }

        public Point GetCaretPosFromCharacter(int caretCharacter)
        {
            var retVal = formatter.GetCaretPosFromCharacter(caretCharacter);
            // Shifts the point by the gap between the baseline of the paragraph line and the
            // baseline of the child's own line, so the caret matches the child's text.
            retVal.Y += GetCaretYOffset(caretCharacter);
            return retVal;
        }

        public int GetCaretPosition(Point position)
        {
            return formatter.GetCaretPosition(position);
        }

        /// <summary>
        /// Calculates the caret position within the paragraph text
        /// from the caret mark of the given expression.
        /// </summary>
        public int GetCaretPosition(MathOnlyObj expr)
        {
            int retVal = 0;
            var mark = new HighlightMark(expr, MarkType.Caret, true);
            if (mark.ExprLocation != null)
            {
                // An empty location means the offset is already paragraph-wide.
                if (mark.ExprLocation.Count == 0)
                {
                    retVal = mark.TextPosition;
                }
                else if (mark.ExprLocation.Count == 1)
                {
                    // For a caret inside child number location, the lengths of all earlier
                    // parameters are added: their text length, or 1 for a parameter without text.
                    // For example, "ab", an expression and "cd" with the caret at offset 1 of
                    // child 2 give 2 + 1 + 1 = 4.
                    int location = mark.ExprLocation[0];
                    int i = 0;
                    for (; i < location; i++)
                    {
                        string text = ((PropertyMember)expr.Parameter(i + 1)).Properties.GetText();
                        if (text != null)
                        {
                            retVal += text.Length;
                        }
                        else
                        {
                            retVal += "|".Length;
                        }
                    }
                    if (i == location)
                    {
                        retVal += mark.TextPosition;
                    }
                }
            }
            return retVal;
        }

        public HighlightMark BuildCaretMark(MathOnlyObj expr, MathLocation clickedLoc, Point offsetInExpr)
        {
            HighlightMark retVal = null;
            // The point becomes a flat offset first, and then the children are walked to find the
            // one that holds it.
            int textPos = GetCaretPosition(offsetInExpr);
            MathLocation relLocation = new MathLocation(clickedLoc);

            int textLength = 0;
            int lastLength = 0;
            for (int i = 0; i < childList.Count; i++)
            {
                // textLength is the flat offset where child i starts, because the previous child's
                // length is added only when the loop moves on.
                textLength += lastLength;
                var child = childList[i];
                if (child is TextDispObj textChild)
                {
                    // A text child takes the caret when the offset is before its end; an offset
                    // exactly at its end passes to the next child.
                    if (textLength + textChild.DisplayText.Length > textPos)
                    {
                        retVal = new HighlightMark(expr, relLocation.Add(i), textPos - textLength, MarkType.Caret);
                        break;
                    }
                    else
                    {
                        lastLength = textChild.DisplayText.Length;
                    }
                }
                else if (child is ParamDispObj)
                {
                    if (textLength == textPos)
                    {
                        // An expression child takes the caret only when the offset equals the
                        // start of its placeholder, and the mark gets offset 1.
                        retVal = new HighlightMark(expr, relLocation.Add(i), 1, MarkType.Caret);
                        break;
                    }
                    else
                    {
                        lastLength = "|".Length;
                    }
                }
            }
            if (retVal == null)
            {
                // No child matched, so the caret goes in the last child, relative to that child's
                // start. For example, "ab", an expression and "cd" with offset 5 give child 2
                // offset 2, while offset 4 already matched child 2 offset 1 in the loop.
                retVal = new HighlightMark(expr, relLocation.Add(childList.Count - 1), textPos - textLength, MarkType.Caret);
            }

            return retVal;
        }

        public HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos)
        {
            // Negative offsets give no mark.
            if (charPos < 0)
            {
                return null;
            }

            int currentPos = 0;
            // A plain text object holds the caret directly when the offset fits within its text.
            if (expr.NameID == NamesText.Text)
            {
                string text = expr.Properties.GetText();
                if (text != null && text.Length >= charPos)
                {
                    return new HighlightMark(expr, new MathLocation(), charPos - currentPos, MarkType.Caret);
                }
            }
            else
            {
                MathLocation exprLocation = new MathLocation();
                for (int i = 0; i < expr.ParameterCount; i++)
                {
                    string text = ((PropertyMember)expr.Parameter(i+1)).Properties.GetText();
                    if (text != null)
                    {
                        // Bounds are inclusive, so an offset at a boundary goes to the end of the
                        // earlier child. With "ab", a textless expression and "cd", offset 2 gives
                        // child 0 offset 2, offset 3 gives child 1 offset 1, and offset 4 gives
                        // child 2 offset 1.
                        if (currentPos+text.Length >= charPos)
                        {
                            return new HighlightMark(expr, exprLocation.Add(i), charPos - currentPos, MarkType.Caret);
                        }
                        else
                        {
                            currentPos += text.Length;
                        }
                    }
                    else
                    {
                        if (currentPos + "|".Length >= charPos)
                        {
                            return new HighlightMark(expr, exprLocation.Add(i), charPos - currentPos, MarkType.Caret);
                        }
                        else
                        {
                            currentPos += "|".Length;
                        }
                    }
                }
            }

            // Offsets past the total length give no mark.
            return null;
        }

        public int GetCharacterPosition(MathOnlyObj expr)
        {
            int retVal = 0;
            var mark = new HighlightMark(expr, MarkType.Caret, true);
            // Works like GetCaretPosition, but it measures the earlier children by the display
            // text in childList rather than by the expression's parameters, and only for a caret
            // one level deep; other marks give 0.
            if (mark.ExprLocation != null && mark.ExprLocation.Count == 1)
            {
                int location = mark.ExprLocation[0];
                // Stops at the caret's child or at the end of the child list, whichever comes
                // first.
                for (int i = 0; i <= location && i < childList.Count; i++)
                {
                    var child = childList[i];
                    if (i < location)
                    {
                        if (child is TextDispObj text)
                        {
                            retVal += text.DisplayText.Length;
                        }
                        else if (child is ParamDispObj)
                        {
                            retVal += "|".Length;
                        }
                    }
                    else if (i == location)
                    {
                        retVal += mark.TextPosition;
                    }
                }
            }
            return retVal;
        }

        private double GetCaretYOffset(int charPos)
        {
            int lineNum = formatter.LineNumber(charPos);
            var line = formatter.GetLine(lineNum);
            var childLine = GetChildLine(charPos);
            // Without a paragraph line there is no offset; without a child line the two baselines
            // are the same and the offset is 0.
            if (line == null)
                return 0;

            double childLineBaseline = line.Baseline;
            if (childLine != null)
            {
                childLineBaseline = childLine.Baseline;
            }
            return (line.Baseline - childLineBaseline);
        }

        public double GetCaretSize(int charPos)
        {
            var childLine = GetChildLine(charPos);
            if (childLine == null)
            {
                // When no child line is found at the offset, the caret height is zero.
                return 0;
            }
            return childLine.Height;
        }

        private PelvetroTextLine GetChildLine(int charPos)
        {
            int length = 0;
            // Walks the children until the running length passes the offset, counting each
            // expression child as one character.
            for (int i = 0; length <= charPos && i < childList.Count; i++)
            {
                var child = childList[i];
                if (child is ITextSource childText)
                {
                    // An offset at the end of a child's text still belongs to that child, which is
                    // asked for the line of the offset relative to its own start.
                    if (length + childText.DisplayText.Length >= charPos)
                    {
                        int childLineNum = childText.LineNumber(charPos - length);
                        // When the child reports no line, its length is not added and the next
                        // child is tried from the same start.
                        if (childLineNum >= 0)
                        {
                            return childText.GetLine(childLineNum);
                        }
                    }
                    else
                    {
                        length += childText.DisplayText.Length;
                    }

                }
                else if (child is ParamDispObj)
                {
                    length += "|".Length;
                }
            }
            return null;
        }

        public bool IsCaretEnabled(MathOnlyObj expr)
        {
            var mark = new HighlightMark(expr, MarkType.Caret, true);
            // The caret is enabled only when it is one level deep and its child is a text child;
            // expression children and out-of-range indices give false.
            if (mark.ExprLocation != null && mark.ExprLocation.Count == 1)
            {
                int location = mark.ExprLocation[0];
                if (location < childList.Count)
                {
                    var child = childList[location];
                    if (child is TextDispObj)
                        return true;
                    else
                        return false;
                }
            }
            return false;
        }

        public void AdjustHighlightToTextMode(MathOnlyObj expr)
        {
            // Only paragraph objects are converted: the paragraph-wide highlight end becomes a
            // caret mark inside a child, and a highlight mark is built from that caret.
            if (expr.NameID == NamesRegions.Paragraph)
            {
                var hiProp = expr.GetHighlightProperty();
                if (hiProp != null)
                {
                    // The end is read before ClearHighlight removes the property.
                    int caretChar = hiProp.HighlightEnd;
                    var hiMark = BuildCaretMark(expr, caretChar);
                    HighlightMark highlightMark = new HighlightMark(hiMark, MarkType.Highlight);
                    expr.ClearHighlight();
                    expr.UpdateTextHighlight(highlightMark, hiMark, expr, null);
                }
            }
        }

        public void AdjustHighlightToSegment(MathOnlyObj expr)
        {
            foreach (var child in childList)
            {
                if (child is ParamDispObj segmentParam)
                {
                    // An expression that has a highlight but no highlight property is reset to one
                    // at offset 1.
                    if (segmentParam.MExpr.MathExpr.HasHighlight())
                    {
                        var hiProp = segmentParam.MExpr.MathExpr.GetHighlightProperty();
                        if (hiProp == null)
                        {
                            segmentParam.MExpr.MathExpr.ClearHighlight();
                            segmentParam.MExpr.MathExpr.SetHighlightProperty(1);
                        }
                    }
                }
            }
        }

        public MathOnlyObj AdjustHighlightToExpressionMode(MathOnlyObj expr)
        {
            // FindHighlightProperty gives the object that holds the highlight.
            var hiProp = expr.FindHighlightProperty();
            if (hiProp != null)
            {
                // A nested object that is not text keeps its highlight and is returned so it can
                // be edited as an expression.
                if (hiProp != expr && hiProp.NameID != NamesText.Text)
                {
                    return hiProp;
                }
                else
                {
                    // The flat caret offset is read before ClearHighlight removes the mark it
                    // comes from, and it is then set on the paragraph itself.
                    int caretChar = GetCaretPosition(expr);
                    expr.ClearHighlight();
                    expr.SetHighlightProperty(caretChar);
                }
            }
            return expr;
        }

        public IEnumerable<MathLocation> BuildTextLocations(MathLocation location)
        {
            for (int i = 0; i < childList.Count; i++)
            {
                // Yields one location per child, in child order, each built from the given
                // location.
                yield return location.Add(i);
            }
            yield break;
        }

        public bool IsSubExpr(EditType editMode, MathOnlyObj expr)
        {
            if (editMode == EditType.ExprEdit)
            {
                // Only in expression editing does a caret one level deep count as being inside a
                // sub-expression.
                var hiMark = new HighlightMark(expr, MarkType.Caret, true);
                if (hiMark.ExprLocation != null && hiMark.ExprLocation.Count == 1)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
