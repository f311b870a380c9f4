/*
 * Displays a single run of editable text and maps between character offsets, caret points and text
 * lines for the editor. A formatter is taken from FormatterCache lazily, on first sizing or
 * drawing, and again after each highlight change. A list of formatting ranges over DisplayText
 * decides where GetTextSegments splits the text for that formatter. Highlight and caret methods
 * act on the mark of a given expression, where an empty expression location means the caret sits
 * directly in this text. Derived classes set DisplayText and supply BuildCaretMark for a character
 * offset.
 */
namespace Zenlavik.VisualDisplay
{
    using Zenlavik.Engine;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    public abstract class EditableTextDispBase : TextDispBase, IHighlightTextSource, ITextSource
    {
        /// <summary>
        /// Created on demand from FormatterCache; it is null until the first sizing, drawing or
        /// highlight update, and null again after Shutdown.
        /// </summary>
        protected PelvetroTextFormatter formatter;
        /// <summary>
        /// Character ranges of formatting settings over DisplayText, including the one highlight
        /// range that UpdateHighlight replaces.
        /// </summary>
        protected TextPropertyList propertyList;

        public IEnumerable<TextFormatProperty> Properties { get { return propertyList.Items; } }

        public string DisplayText { get; protected set; }

        /// <summary>
        /// Returns a flag indicating if the object is active.
        /// </summary>
        public bool IsActive { get; private set; } = true;

        /// <summary>
        /// Reports zero lines while no formatter exists, rather than creating one.
        /// </summary>
        public int NumberOfLines => (formatter == null) ? 0 : formatter.NumberOfLines;

        public override double? Baseline
        {
            get
            {
                // Without a formatter the baseline is 0 rather than null.
                return (formatter != null) ? formatter.Baseline : 0d;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public EditableTextDispBase()
        {
            propertyList = new TextPropertyList();
        }

        public EditableTextDispBase(EditableTextDispBase original)
            : base(original)
        {
            DisplayText = original.DisplayText;
            // The formatter is not carried over; the copy fetches its own when it is first sized
            // or drawn.
            propertyList = new TextPropertyList(original.propertyList);
        }

        /// <summary>
        /// Shuts down the object because it is no longer going to be used.
        /// </summary>
        public override void Shutdown()
        {
            formatter = null;
            propertyList = null;
            // IsActive going false marks the object as shut down for callers that still hold it.
            IsActive = false;
            base.Shutdown();
        }

        internal override void Validate()
        {
        }

        /// <summary>
        /// If the size was changed, recalculates the size of the object.
        /// </summary>
        public override void CalculateSize()
        {
            // Nothing is recomputed unless SizeChanged is set, and clearing it at the end makes
            // repeated calls cheap.
            if (SizeChanged)
            {
                if (formatter == null)
                {
                    formatter = FormatterCache.Get(this);
                }

                // Formatter sizes are multiplied by Scale and clamped to at least 1, so empty text
                // still yields a 1 by 1 box.
                double xSize = Math.Max(1, formatter.Width * Scale);
                double ySize = Math.Max(1, formatter.Height * Scale);
                defaultSize = new Size(xSize, ySize);

                XSize = defaultSize.Width;
                YSize = defaultSize.Height;

                // A formatter with almost no height has no usable center line, so half the box
                // height is used instead; for example, a height of 0 gives a 1 unit box with its
                // center at 0.5.
                if (formatter.Height < 0.001)
                {
                    THYSize = (defaultSize.Height / 2);
                }
                else
                {
                    THYSize = formatter.CenterLine * Scale;
                }

                // The size changed, so the object must be placed again.
                Positioned = false;
                SizeChanged = false;
            }
        }

        public override double GetCenterLine()
        {
            // The center line is measured from the top-left corner, so it follows the object when
            // it moves.
            return GetCornerY(DispBoxCorner.TL) + THYSize;
        }

        /// <summary>
        /// Draws the text on the given drawing context.
        /// </summary>
        internal void Draw(DrawingContext dc, Point point)
        {
            if (formatter == null)
            {
                formatter = FormatterCache.Get(this);
            }
            formatter.Draw(dc, point);
        }

        public bool UpdateHighlight(MathOnlyObj expr)
        {
            bool retVal = false;
            // remove the highlight
            if (propertyList.RemoveAll(delegate (TextFormatProperty nxt) { return nxt.Setting is HighlightStyleSetting; }) > 0)
            {
                retVal = true;
            }
            var hiMark = expr.GetHighlightProperty();
            if (hiMark != null)
            {
                // The end is clamped to the text length; for example, an end of 10 on a
                // 4-character text gives 4. The start is used as given.
                int end = Math.Min(hiMark.HighlightEnd, DisplayText.Length);
                propertyList.Add(new TextFormatProperty(new HighlightStyleSetting(), hiMark.HighlightStart, end));
                retVal = true;
            }

            // update the formatter to take in to account the updated highlight
            formatter = FormatterCache.Get(this);
            return retVal;
        }

        public int LineNumber(int caretPos)
        {
            return formatter.LineNumber(caretPos);
        }

        public PelvetroTextLine GetLine(int lineNum)
        {
            return formatter.GetLine(lineNum);
        }

        public IEnumerable<PelvetroParagraphSegment> GetTextSegments()
        {
            int lastStart = 0;
            // The loop runs one past the last character so the final run is always yielded. For
            // example, "abc" with a change at 1 gives "a" starting at 0 and "bc" starting at 1,
            // and empty text yields one empty segment.
            for (int c = 0; c <= DisplayText.Length; c++)
            {
                if (propertyList.HasChanged(c) || c == DisplayText.Length)
                {                   
                    // A segment's settings are the properties active at its first character.
                    var settingData = new TextSettingData(this, propertyList.ActiveProperties(lastStart));
                    yield return new PelvetroTextSegment(DisplayText.Substring(lastStart, c - lastStart), settingData) { Start = lastStart };
                    lastStart = c;
                }
            }
        }

        public Point GetCaretPosFromCharacter(int caretCharacter)
        {
            return formatter.GetCaretPosFromCharacter(caretCharacter);
        }

        public int GetCaretPosition(Point position)
        {
            return formatter.GetCaretPosition(position);
        }

        public abstract HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos);

        public HighlightMark BuildCaretMark(MathOnlyObj expr, MathLocation clickedLoc, Point offsetInExpr)
        {
            // The formatter turns the clicked point into a character offset; clickedLoc is used as
            // given.
            int caretChar = GetCaretPosition(offsetInExpr);
            return new HighlightMark(expr, clickedLoc, caretChar, MarkType.Caret);
        }

        public int GetCharacterPosition(MathOnlyObj expr)
        {
            var mark = expr.GetHighlightMark(MarkType.Caret);
            if (mark == null)
            {
                // With no caret mark, the caret is treated as being at the start.
                return 0;
            }
            else
            {
                return mark.TextPosition;
            }
        }

        /// <summary>
        /// Returns the caret position in the text from the caret mark
        /// of the given expression.
        /// </summary>
        public int GetCaretPosition(MathOnlyObj expr)
        {
            int retVal = 0;
            var mark = new HighlightMark(expr, MarkType.Caret, true);
            // Only a caret whose location is empty, meaning it is inside this text itself, gives
            // its offset; a caret at any nested location yields 0.
            if (mark.ExprLocation != null && mark.ExprLocation.Count == 0)
            {
                retVal = mark.TextPosition;
            }
            return retVal;
        }

        public double GetCaretSize(int charPos)
        {
            int lineNum = formatter.LineNumber(charPos);
            var line = formatter.GetLine(lineNum);
            // When the formatter has no line for the offset, the full text height serves as the
            // caret height.
            if (line == null)
            {
                return formatter.Height;
            }
            return line.Height;
        }

        public virtual bool IsCaretEnabled(MathOnlyObj expr)
        {
            return expr.HasHighlightProperty();
        }

        public void AdjustHighlightToTextMode(MathOnlyObj expr)
        {
        }

        public void AdjustHighlightToSegment(MathOnlyObj expr)
        {
        }

        public MathOnlyObj AdjustHighlightToExpressionMode(MathOnlyObj expr)
        {
            var hiProp = expr.GetHighlightProperty();
            // The range collapses to one point: for a caret-started mark the end moves back to the
            // start, and otherwise the start moves up to the end.
            if (hiProp != null)
            {
                // this is set back to the original position for now because the start and end
                // are at different positions, desipte the marktype being a caret
                if (hiProp.MarkStart == MarkType.Caret)
                {
                    hiProp.HighlightEnd = hiProp.HighlightStart;
                }
                else
                {
                    hiProp.HighlightStart = hiProp.HighlightEnd;
                }
            }
            return expr;
        }

        public IEnumerable<MathLocation> BuildTextLocations(MathLocation location)
        {
            // A single text run has exactly one text location, the one passed in.
            yield return location;
        }

        public bool IsSubExpr(EditType editMode, MathOnlyObj expr)
        {
            // Plain text has no sub-expressions to edit.
            return (false);
        }
    }
}
