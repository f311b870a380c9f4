/*
 * Records which content a mouse click hit and whether the click landed on an existing highlight.
 * SetClickedContent takes every item under the pointer and picks one in order of preference. A
 * math expression content wins first, then an expression container content, then whichever item
 * comes first. When several items of the chosen kind were hit, any item that is the parent of
 * another hit item is dropped, so the innermost one wins. The two highlight flags are cleared on
 * each call and set only on the paths that return early.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Pelvetro.WPF
{
    public class ContentClickInfo : ClickInfo
    {
        public ContentBase ClickedContent { get; private set; }
        /// <summary>
        /// Marks the click as consumed; SymHighlightAutoComplete skips its base mouse-up and
        /// double-click handling when this is true.
        /// </summary>
        public bool Handled;

        /// <summary>
        /// True when the chosen content has its own highlight or sits inside a highlighted
        /// ExpressionContainer ancestor.
        /// </summary>
        public bool ClickOnHighlight;
        /// <summary>
        /// Set only in text edit mode, when the caret position under the click falls between the
        /// start and caret highlight marks.
        /// </summary>
        public bool ClickOnTextHighlight;

        public ContentClickInfo(ContentBase content, MouseButtonEventArgs e, IInputElement element, ClickDirection direction)
            : base(e, element, direction)
        {
            ClickedContent = content;
        }
        public ContentClickInfo(ContentBase content, Point location, ClickDirection direction)
            : base(location, direction)
        {
            ClickedContent = content;
        }

        internal void SetClickedContent(ContentBase content)
        {
            ClickedContent = content;
        }
        /// <summary>
        /// The flags are reset first so values from an earlier call on the same object do not carry
        /// over.
        /// </summary>
        internal void SetClickedContent(IEnumerable<ContentBase> clickedItems)
        {
            ClickOnHighlight = false;
            ClickOnTextHighlight = false;

            // If any math expression content was hit, expression containers are not considered,
            // even if one was also under the pointer.
            var mathContent = clickedItems.Where(item => item is MathExpressionContent).Cast<MathExpressionContent>();
            if (mathContent.Any())
            {
                ClickedContent = GetClickedContent(mathContent);

                if (ClickedContent != null)
                {
                    if (ClickedContent.HasHighlight())
                    {
                        if (ClickedContent.EditMode == EditType.Text)
                        {
                            var mathItem = ClickedContent.HighlightedContent as MathExpressionContent;
                            if (mathItem != null)
                            {
                                var markA = mathItem.HighlightExpression.MathExpr.GetHighlightMark(MarkType.Start);
                                var markB = mathItem.HighlightExpression.MathExpr.GetHighlightMark(MarkType.Caret);

                                if (markA != null && markB != null)
                                {
                                    // Both ends of the range count: with start 3 and caret 7, a
                                    // click that maps to caret position 3 or 7 counts as on the
                                    // text highlight.
                                    var startIndex = markA.TextPosition;
                                    var lastIndex = markB.TextPosition;

                                    var position = mathItem.HighlightExpression.GetCaretPosition(ScrolledPosition);

                                    if (startIndex <= position && position <= lastIndex)
                                    {
                                        ClickOnTextHighlight = true;
                                    }
                                }
                            }
                        }
                        // This is set for any highlighted content, whether or not the text-range
                        // test above succeeded.
                        ClickOnHighlight = true;
                        return;
                    }
                    else if (ClickedContent is PositionedContent item && ParentHasHighlight(item.PositionedObject))
                    {
                        ClickOnHighlight = true;
                        return;
                    }
                }
            }
            else
            {
                var ecContent = clickedItems.Where(item => item is ExpressionContainerContent).Cast<ExpressionContainerContent>();
                if (ecContent.Any())
                {
                    ClickedContent = GetClickedContent(ecContent);

                    if (ClickedContent != null)
                    {
                        if (ClickedContent.HasHighlight())
                        {
                            ClickOnHighlight = true;
                            return;
                        }
                        else if (ClickedContent is PositionedContent item && ParentHasHighlight(item.PositionedObject))
                        {
                            ClickOnHighlight = true;
                            return;
                        }
                    }
                }
                else
                {
                    // Used only when the click hit neither kind of content. An empty input gives
                    // null, and both flags stay false.
                    ClickedContent = clickedItems.FirstOrDefault();
                }
            }
        }
        /// <summary>
        /// Walks up the ParentObj chain for as long as each parent is an ExpressionContainer. It
        /// stops and returns false at the first parent of another type, or when there is no parent.
        /// </summary>
        static bool ParentHasHighlight(PositionedPaintObj content)
        {
            if (content.ParentObj is ExpressionContainer parentContainer)
            {
                if (parentContainer.HasHighlight() || ParentHasHighlight(parentContainer))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A single candidate is returned as is. Several candidates are narrowed by RemoveParents
        /// and the first survivor is taken. An empty sequence gives null.
        /// </summary>
        static PositionedContent GetClickedContent(IEnumerable<PositionedContent> clickedItems)
        {
            var count = clickedItems.Count();
            if (count == 1)
            {
                return clickedItems.First();
            }
            else if (count > 1)
            {
                return RemoveParents(clickedItems).FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Works in two passes over the input. The first pass collects the parent of each item, and
        /// the second lazily yields the items that are not one of those parents. For example, if A
        /// is hit and B is hit with A's object as its parent, only B is yielded.
        /// </summary>
        static IEnumerable<PositionedContent> RemoveParents(IEnumerable<PositionedContent> clickedItems)
        {
            HashSet<PaintObj> removedItems = new HashSet<PaintObj>();
            foreach (var obj in clickedItems)
            {
                if (obj.PositionedObject.ParentObj != null)
                    removedItems.Add(obj.PositionedObject.ParentObj);
            }
            foreach (var obj in clickedItems)
            {
                if (!removedItems.Contains(obj.PositionedObject))
                    yield return obj;
            }
        }
    }
}
