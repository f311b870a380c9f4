/*
 * Records which content a mouse click, drag or point landed on, and whether that click fell on a
 * highlight. The constructors pass the WPF mouse or drag arguments, or a bare point, to ClickInfo
 * along with a click direction. When several pieces of content lie under the click,
 * SetClickedContent prefers math expression content, then expression containers, then any item.
 * Among nested candidates it drops every one whose object is the direct parent of another
 * candidate's object, then takes the first that remains. ClickOnHighlight is reset first and then
 * set when the chosen content, or an expression container above it, has a highlight.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Core;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    public class ContentClickInfo : ClickInfo
    {
        public ContentBase ClickedContent { get; private set; }
        /// <summary>
        /// Checked by SymHighlightAutoComplete after the popup has seen a mouse event; when it is
        /// true, the base mouse handling is skipped.
        /// </summary>
        public bool Handled;
        /// <summary>
        /// Set only by the overload of SetClickedContent that takes a list of items, which resets
        /// it to false on entry.
        /// </summary>
        public bool ClickOnHighlight;

        public ContentClickInfo(ContentBase content, System.Windows.Input.MouseButtonEventArgs e, System.Windows.IInputElement element, 
                                Zenlavik.Core.ClickDirection direction) : base(e, element, direction)
        {
            ClickedContent = content; 
        }

        /// <summary>
        /// A drop always resolves its position with the Nearest direction.
        /// </summary>
        public ContentClickInfo(ContentBase content, System.Windows.DragEventArgs e, System.Windows.IInputElement element) 
            : base(e, element, Core.ClickDirection.Nearest)
        {
            ClickedContent = content;
        }        

        public ContentClickInfo(ContentBase content, System.Windows.Point location, Zenlavik.Core.ClickDirection direction) : base(location, direction)
        {
            ClickedContent = content;
        }

        internal void SetClickedContent(ContentBase content)
        {
            ClickedContent = content; 
        }

        /// <summary>
        /// Chooses among every item under the click, and decides ClickOnHighlight at the same time.
        /// </summary>
        internal void SetClickedContent(IEnumerable<ContentBase> clickedItems, Zenlavik.Core.ClickDirection direction, ContentBase lastClickedContent)
        {
            ClickOnHighlight = false;
            // Math expression content takes priority: if any is present, containers and other
            // content are never considered.
            IEnumerable<MathExpressionContent> exprContent = clickedItems.Where(item => item is MathExpressionContent).Cast<MathExpressionContent>(); 

            if (exprContent.Count() > 0)
            {
                ClickedContent = GetClickedContent(exprContent, direction, lastClickedContent);

                if (ClickedContent != null)
                {
                    if (ClickedContent.HasHighlight())
                    {
                        ClickOnHighlight = true;
                        return;
                    }
                    else
                    {
                        // Allows highlights to be selected even when clicked in the middle of a paren...
                        PositionedContent containerContent = ClickedContent as PositionedContent;

                        // The container's own highlight check failed, so the expression containers
                        // above it are searched instead.
                        if (containerContent != null && ParentHasHighlight(containerContent.PositionedObject))
                        {
                            ClickOnHighlight = true;
                            return;
                        }
                    }
                }
            }
            else
            {
                IEnumerable<ExpressionContainerContent> containerContent =
                                        clickedItems.Where(item => item is ExpressionContainerContent).Cast<ExpressionContainerContent>();

                // With no expression or container content at all, the first item is taken, or null
                // when the sequence is empty.
                if (containerContent.Count() > 0)
                {
                    ClickedContent = GetClickedContent(containerContent, direction, lastClickedContent);

                    if (ClickedContent != null)
                    {
                        if (ClickedContent.HasHighlight())
                        {
                            ClickOnHighlight = true;
                        }
                        else
                        {
                            PositionedContent content = ClickedContent as PositionedContent;

                            if (content != null && ParentHasHighlight(content.PositionedObject))
                            {
                                ClickOnHighlight = true;
                                return;
                            }
                        }
                    }
                }
                else
                    ClickedContent = clickedItems.FirstOrDefault();
            }
        }

        /// <summary>
        /// Walks up ParentObj for as long as each parent is an ExpressionContainer, and returns
        /// true at the first one with a highlight. The walk stops at the first parent that is not
        /// an ExpressionContainer.
        /// </summary>
        private bool ParentHasHighlight(PositionedPaintObj content)
        {
            ExpressionContainer parentContainer = content.ParentObj as ExpressionContainer;

            if(parentContainer != null)
            {
                if(parentContainer.HasHighlight() || ParentHasHighlight(parentContainer))
                    return true; 
            }

            return false; 
        }

        /// <summary>
        /// A single candidate is returned as is. With several, the first one left by RemoveParents
        /// is returned, and with none the result is null.
        /// </summary>
        private ContentBase GetClickedContent(IEnumerable<PositionedContent> clickedItems, Zenlavik.Core.ClickDirection direction, ContentBase lastClickedContent)
        {
            int clickCount = clickedItems.Count();

            if (clickCount == 1)
                return clickedItems.First();
            else if (clickCount > 1)
                return RemoveParents(clickedItems).FirstOrDefault();

            return null;
        }

        /// <summary>
        /// Example: candidate A wraps a paren, and candidate B's object has A's object as its
        /// parent. The first pass collects A's object, so the second pass yields only B. Because
        /// this is a deferred iterator, clickedItems is enumerated twice when the result is
        /// consumed.
        /// </summary>
        private IEnumerable<PositionedContent> RemoveParents(IEnumerable<PositionedContent> clickedItems)
        {
            HashSet<PaintObj> removedItems = new HashSet<PaintObj>();

            foreach (PositionedContent item in clickedItems)
            {
                if (item.PositionedObject.ParentObj != null)
                    removedItems.Add(item.PositionedObject.ParentObj);
            }

            foreach (PositionedContent item in clickedItems)
            {
                if (!removedItems.Contains(item.PositionedObject))
                    yield return item;
            }
        }
    }
}
