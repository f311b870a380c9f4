/*
 * Wraps a math object (MathExpr) and a display object (DisplayExpr) built from its NameID, and
 * places the pair in the paint tree. Layout, colors, scaling and visuals are forwarded to
 * DisplayExpr. Tree queries such as Find, Parent, FindParameter, GetLocation and GetHyperlink
 * recurse through DisplayExpr.Parameters, where each parameter's MExpr is a nested SymExpression.
 * Highlight state lives as properties on MathExpr and reaches the screen through
 * SetVisualHighlightChanged, UpdateHighlightDisplay and RenderVisuals. Caret keys are handed to a
 * TextHighlighter that every constructor creates. When DisplayExpr has a TextSource, caret
 * positions and marks come from it; otherwise the expression acts as one box with caret positions
 * 0 and 1.
 */
using System;
using System.Collections.Generic;
using Pelvetro.Engine;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Linq;

namespace Pelvetro.VisualDisplay
{
    public class SymExpression : PositionedPaintObj
    {
        /// <summary>
        /// Shutdown sets this field to null, so members that use MathExpr expect to be called
        /// before shutdown.
        /// </summary>
        public MathOnlyObj MathExpr;
        /// <summary>
        /// Reset and FromXml replace this with a fresh MathObj built from MathExpr.NameID, which
        /// discards the previous display object.
        /// </summary>
        public MathObj DisplayExpr { get; private set; }
        public readonly TextHighlightingType TextHighlight;
        /// <summary>
        /// Reset, SetRenderingChanged and ClearChangedKeys set this to null.
        /// </summary>
        public RenderingKey RenderKey { get; set; }
        public override bool PositionAdorners
        {
            get
            {
                return DisplayExpr.PositionAdorners;
            }
            set
            {
                DisplayExpr.PositionAdorners = value;
            }
        }
        /// <summary>
        /// True only when the parent is a ParamDispObj that reports itself as text; any other
        /// parent gives false.
        /// </summary>
        public bool IsText
        {
            get
            {
                var param = ParentObj as ParamDispObj;
                return param != null && param.IsText;
            }
        }

        private readonly TextHighlighter highlighter;

        public static bool IsNumWithValue(SymExpression expr)
        {
            return expr != null && MathOnlyObj.IsNumWithValue(expr.MathExpr);
        }
        public static bool IsEmptyBox(SymExpression expr)
        {
            return expr != null && MathOnlyObj.IsEmptyBox(expr.MathExpr);
        }
        public static bool IsEmptyText(SymExpression expr)
        {
            return expr != null && MathOnlyObj.IsEmptyText(expr.MathExpr);
        }
        public static bool IsNameOnly(SymExpression expr, ITypeComparer typeComparer)
        {
            return expr != null && MathOnlyObj.IsNameOnly(expr.MathExpr, typeComparer);
        }
        public static bool IsUndefined(SymExpression expr, int numParam, ITypeComparer typeComparer)
        {
            return expr != null && MathOnlyObj.IsUndefined(expr.MathExpr, numParam, typeComparer);
        }
        public static bool IsTextObject(SymExpression expr)
        {
            return expr != null && MathOnlyObj.IsTextObject(expr.MathExpr);
        }
        public static bool IsParagraph(SymExpression expr)
        {
            return expr != null && MathOnlyObj.IsParagraph(expr.MathExpr);
        }
        /// <summary>
        /// The undefined check is made with zero parameters.
        /// </summary>
        public static bool CanBeNameMode(SymExpression expr, ITypeComparer typeComparer)
        {
            return IsUndefined(expr, 0, typeComparer) || IsEmptyText(expr) || IsNumWithValue(expr);
        }
        public static bool CanBeTextMode(SymExpression expr)
        {
            return IsTextObject(expr) || IsParagraph(expr) || IsEmptyBox(expr);
        }
        /// <summary>
        /// Besides this object's own flag, the direct parameters are checked; each parameter's own
        /// property checks its children in turn, so a change at any depth is reported.
        /// </summary>
        public override bool RenderingChanged
        {
            get
            {
                if(renderingChanged)
                {
                    return true;
                }
                if(DisplayExpr != null)
                {
                    if(DisplayExpr.Parameters.Where(param => param.MExpr.RenderingChanged).FirstOrDefault() != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Yields nothing while DisplayExpr is null.
        /// </summary>
        public override IEnumerable<ViewModelVisual> Visuals
        {
            get
            {
                if(DisplayExpr != null)
                {
                    foreach(var visual in DisplayExpr.Visuals)
                    {
                        yield return visual;
                    }
                }
            }
        }
        /// <summary>
        /// This constructor leaves MathExpr and DisplayExpr null; FromXml is what fills them.
        /// </summary>
        public SymExpression():
            base()
        {
            highlighter = new TextHighlighter(this);
        }
        public SymExpression(MathOnlyObj mathExpr)
        {
            MathExpr = mathExpr;
            // The display object starts from the name id alone and has this object as its parent.
            DisplayExpr = new MathObj(MathExpr.NameID) { ParentObj = this };
            highlighter = new TextHighlighter(this);
        }
        public SymExpression(SymExpression expr):
            base(expr)
        {
            // A new MathOnlyObj and a new display object are built, so the copy does not share a
            // display object with the source.
            MathExpr = new MathOnlyObj(expr.MathExpr);
            DisplayExpr = new MathObj(MathExpr.NameID) { ParentObj = this };
            if(expr.StylesAndClasses != null)
            {
                StylesAndClasses = new MathOnlyObj(expr.StylesAndClasses);
            }
            highlighter = new TextHighlighter(this);
        }
        /// <summary>
        /// Drops the display object and the render key, so sizes and visuals must be rebuilt before
        /// the next paint.
        /// </summary>
        public void Reset(IDocument owner)
        {
            Owner = owner;
            DisplayExpr = new MathObj(MathExpr.NameID) { ParentObj = this };
            RenderKey = null;
        }
        // This function adds 10 to the box if the parent is a ContentList.
        public Rect GetExtendedBox()
        {
            // Example: container rectangle X 0, width 300; own rectangle Y 50, height 20; the
            // result is X 0, Y 40, width 300, height 30.
            Rect dispRect = GetDispRect();
            if(ParentObj is ExpressionContainer container)
            {
                if(container.ContainerExpr.NameID == NamesRegions.ContentList)
                {
                    Rect containerRect = container.GetDispRect();
                    dispRect = new Rect(containerRect.X, dispRect.Y - 10, containerRect.Width, dispRect.Height + 10);
                }
            }
            return dispRect;
        }
        /// <summary>
        /// With no visual object of its own, the walk climbs ParentObj to the nearest SymExpression
        /// ancestor and marks that one. The loop stops there by setting paintObj to null. If no
        /// such ancestor exists, nothing is marked.
        /// </summary>
        public override void SetVisualChanged()
        {
            if(DisplayExpr.VisualObject != null)
            {
                DisplayExpr.VisualObject.HasChanged = true;
            }
            else
            {
                var paintObj = ParentObj;
                while(paintObj != null)
                {
                    if(paintObj is SymExpression exprDisp)
                    {
                        exprDisp.SetVisualChanged();
                        paintObj = null;
                    }
                    else
                    {
                        paintObj = paintObj.ParentObj;
                    }
                }
            }
        }
        /// <summary>
        /// Does the same as SetVisualChanged, but for the highlight visual.
        /// </summary>
        public override void SetVisualHighlightChanged()
        {
            if(DisplayExpr.VisualHighlight != null)
            {
                DisplayExpr.VisualHighlight.HasChanged = true;
            }
            else
            {
                var paintObj = ParentObj;
                while(paintObj != null)
                {
                    if(paintObj is SymExpression exprDisp)
                    {
                        exprDisp.SetVisualHighlightChanged();
                        paintObj = null;
                    }
                    else
                    {
                        paintObj = paintObj.ParentObj;
                    }
                }
            }
        }
        /// <summary>
        /// Only visuals that are flagged as changed are updated, and the object visual is handled
        /// before the highlight visual.
        /// </summary>
        public void UpdateVisuals()
        {
            if(DisplayExpr.VisualObject != null && DisplayExpr.VisualObject.HasChanged)
            {
                DisplayExpr.VisualObject.Update();
            }
            if(DisplayExpr.VisualHighlight != null && DisplayExpr.VisualHighlight.HasChanged)
            {
                DisplayExpr.VisualHighlight.Update();
            }
        }
        private bool HasVisualChanged()
        {
            if(DisplayExpr.VisualObject != null && DisplayExpr.VisualObject.HasChanged)
            {
                return true;
            }
            if(DisplayExpr.VisualHighlight != null && DisplayExpr.VisualHighlight.HasChanged)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// In Immediate mode the update runs at once. In Background mode it is queued on the WPF
        /// dispatcher at background priority, and nothing happens when Application.Current is null.
        /// Any other render type does nothing.
        /// </summary>
        public override void RenderVisuals(RenderType renderingState)
        {
            if(HasVisualChanged())
            {
                switch(renderingState)
                {
                    case RenderType.Immediate:
                        UpdateVisuals();
                        break;
                    case RenderType.Background:
                        System.Windows.Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            UpdateVisuals();
                        }));
                        break;
                }
            }
        }
        /// <summary>
        /// The render key is always cleared, and the flag is pushed down to every parameter before
        /// the base flag is set. The visual is marked changed only when changed is true.
        /// </summary>
        public override void SetRenderingChanged(bool changed)
        {
            RenderKey = null;
            if(DisplayExpr != null)
            {
                foreach(var param in DisplayExpr.Parameters)
                {
                    param.MExpr.SetRenderingChanged(changed);
                }
            }
            if(changed)
            {
                SetVisualChanged();
            }
            base.SetRenderingChanged(changed);
        }
        /// <summary>
        /// The hit test looks at this object's own box only and never returns a child.
        /// </summary>
        public override PositionedPaintObj GetContentAt(Point clickPoint)
        {
            if(!DisplayExpr.InBox(clickPoint))
            {
                return null;
            }
            return this;
        }
        /// <summary>
        /// Clamps the point onto the display rectangle. Example: for left 10, right 50, top 20 and
        /// bottom 40, the point (30,5) maps to (30,20) and (0,0) maps to the top-left corner
        /// (10,20).
        /// </summary>
        public override Point GetNearestPointInExpr(Point position)
        {
            Point retVal;
            Rect dispRect = GetDispRect();
            // Position x is in the display box
            if(dispRect.Left <= position.X && position.X <= dispRect.Right)
            {
                if(position.Y < dispRect.Top)
                {
                    // Place it in the top;
                    retVal = new Point(position.X, dispRect.Top);
                }
                else if(position.Y > dispRect.Bottom)
                {
                    retVal = new Point(position.X, dispRect.Bottom);
                }
                else
                {
                    retVal = position;
                }
            }
            else if(dispRect.Top <= position.Y && position.Y <= dispRect.Bottom)
            {
                if(position.X < dispRect.Left)
                {
                    retVal = new Point(dispRect.Left, position.Y);
                }
                else if(position.X > dispRect.Right)
                {
                    retVal = new Point(dispRect.Right, position.Y);
                }
                else
                {
                    retVal = position;
                }
            }
            else if(dispRect.Top > position.Y)
            {
                // Outside both ranges the nearest corner is chosen; for example, (60,50) falls to
                // the else branch below and gives the bottom-right corner.
                retVal = dispRect.Left > position.X ? dispRect.TopLeft : dispRect.TopRight;
            }
            else
            {
                retVal = dispRect.Left > position.X ? dispRect.BottomLeft : dispRect.BottomRight;
            }
            return retVal;
        }
        public override SymExpression GetHyperlink(Point position)
        {
            // This expression counts as a link only when it is a Hyperlink with exactly two
            // parameters and the point is inside its box.
            if(InBox(position) && MathExpr.NameID == NamesCore.Hyperlink && MathExpr.ParameterCount == 2)
            {
                return this;
            }
            // Only parameters whose box contains the point are searched, and the first match found
            // depth first is returned.
            foreach(var param in DisplayExpr.Parameters)
            {
                if(param.InBox(position))
                {
                    var retVal = param.MExpr.GetHyperlink(position);
                    if(retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Only identity counts; parameters are not treated as children here.
        /// </summary>
        public override bool ContainsChild(PositionedPaintObj child)
        {
            return child == this;
        }
        public override PositionedPaintObj GetMarkedChild(MarkType whichMark)
        {
            // A mark on any part of MathExpr makes this expression the marked child; no nested
            // SymExpression is returned.
            if(!MathExpr.HasMark(whichMark))
            {
                return null;
            }
            return this;
        }
        public override void Shutdown()
        {
            // MathExpr is set to null before the display object shuts down, so the object is no
            // longer usable afterwards.
            MathExpr = null;
            DisplayExpr?.Shutdown();
            base.Shutdown();
        }
        public override void UpdateParents(PaintObj parent)
        {
            base.UpdateParents(parent);
            // The display object is reparented to this expression after the base has updated this
            // object's own parent.
            DisplayExpr.UpdateParents(this);
        }
        public override void BuildREVisual()
        {
            REVisualObject = new MathExprREVisual(this);
            DisplayExpr.BuildREVisual();
        }
        public override void BuildVisuals()
        {
            DisplayExpr.BuildVisuals();
        }
        public override void CalculateSize()
        {
            // The display object is measured only when SizeChanged is set; its three sizes are
            // then copied and the flag is cleared.
            if(SizeChanged)
            {
                DisplayExpr.CalculateSize();
                XSize = DisplayExpr.XSize;
                YSize = DisplayExpr.YSize;
                THYSize = DisplayExpr.THYSize;
                SizeChanged = false;
            }
        }
        public override bool Contains(PaintObj paintObj)
        {
            return (DisplayExpr != null && DisplayExpr.Contains(paintObj)) ||
                base.Contains(paintObj);
        }

        public override void LocateAt(double x, double y, DispBoxCorner corner)
        {
            base.LocateAt(x, y, corner);

            // After the base moves this object, each display visual repositions itself to follow.
            foreach(var visual in DisplayExpr.Visuals)
            {
                visual.UpdatePosition();
            }
        }
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // Reads the MathOnlyObj child element written by ToXml.
            var xmlElement = XMLHelper.GetElement("MathOnlyObj", xml);
            MathExpr = XMLHelper.BuildObject<MathOnlyObj>(xmlElement);
            DisplayExpr = new MathObj(MathExpr.NameID);
        }
        public override XElement ToXml()
        {
            var retVal = base.ToXml();
            // Saves a copy with its highlight cleared, so the XML has no highlight and the live
            // expression keeps its own.
            var saveMathExpr = new MathOnlyObj(MathExpr);
            saveMathExpr.ClearHighlight();
            retVal.Add(saveMathExpr.ToXml());
            return retVal;
        }
        public override void SetScale(double scale)
        {
            base.SetScale(scale);
            DisplayExpr?.SetScale(scale);
        }
        public override void SetColor(ColorLocation location, Color color)
        {
            base.SetColor(location, color);
            DisplayExpr?.SetColor(location, color);
        }
        public override void ClearColor(ColorLocation location)
        {
            base.ClearColor(location);
            DisplayExpr?.ClearColor(location);
        }
        public override bool IsHighlighted()
        {
            // Looks for a Highlight property and expects at most one, since SingleOrDefault throws
            // when there are several.
            return MathExpr.Properties.Get(PropertyType.Highlight).SingleOrDefault() != null;
        }
        public override PositionedPaintObj AdjustHighlightToEditMode(EditType newEditMode)
        {
            // For expression mode the text source returns an adjusted math object. The matching
            // SymExpression is then looked up in this subtree, and the result is null if that
            // object is not found here.
            if(newEditMode == EditType.Expression)
            {
                if(DisplayExpr.TextSource != null)
                {
                    var newMathExpr = DisplayExpr.TextSource.AdjustHighlightToExpressionMode(MathExpr);
                    return Find(newMathExpr);
                }
            }
            else if(newEditMode == EditType.Text)
            {
                // In text mode a highlight property with argument 0 is ensured before the text
                // source adjusts it.
                if(!MathExpr.HasHighlight())
                {
                    MathExpr.SetHighlightProperty(0);
                }
                if(DisplayExpr.TextSource != null)
                {
                    DisplayExpr.TextSource.AdjustHighlightToTextMode(MathExpr);
                }
            }
            return this;
        }
        public override void UpdateTextHighlight(HighlightContainerMark firstMark, HighlightContainerMark lastMark)
        {
            // This expression's path is measured within firstMark's container, and that same path
            // is also compared against lastMark.
            var location = GetContainerLocation(firstMark.Container, this);
            var newFirstMark = BuildUpdateHighlightMark(firstMark);
            // When this expression does not hold firstMark and firstMark's path compares greater
            // than this one's, the start is placed at character 0, or at box position 0 when there
            // is no text source.
            if(newFirstMark == null && MathLocation.Compare(firstMark.ContainerLocation, location) == LocationCompare.GreaterThan)
            {
                if(DisplayExpr.TextSource != null)
                {
                    newFirstMark = DisplayExpr.TextSource.BuildCaretMark(MathExpr, 0);
                    if(newFirstMark != null)
                    {
                        // The boundary mark is set to MarkType.None rather than the type the text
                        // source gave it.
                        newFirstMark.WhichMark = MarkType.None;
                    }
                }
                else
                {
                    newFirstMark = new HighlightMark(MathExpr, new MathLocation(), 0, MarkType.None);
                }
            }

            var newLastMark = BuildUpdateHighlightMark(lastMark);
            // When this expression does not hold lastMark and its path compares greater than
            // lastMark's, the end is placed after the last character. For example, the text "abc"
            // gives position 3, and without a text source the end is box position 1.
            if(newLastMark == null && MathLocation.Compare(location, lastMark.ContainerLocation) == LocationCompare.GreaterThan)
            {
                if(DisplayExpr.TextSource != null)
                {
                    int lastCharPosition = DisplayExpr.TextSource.DisplayText.Length;
                    newLastMark = DisplayExpr.TextSource.BuildCaretMark(MathExpr, lastCharPosition);
                    if(newLastMark != null)
                    {
                        newLastMark.WhichMark = MarkType.None;
                    }
                }
                else
                {
                    newLastMark = new HighlightMark(MathExpr, new MathLocation(), 1, MarkType.None);
                }
            }

            // If either end could not be set, the expression and its parameters lose any
            // highlight.
            if(newFirstMark != null && newLastMark != null)
            {
                MathExpr.UpdateTextHighlight(newFirstMark, newLastMark, MathExpr);
                SetVisualHighlightChanged();
            }
            else
            {
                ClearHighlight();
            }
        }
        /// <summary>
        /// The direct parameters are all checked before any is searched deeper, and matches are
        /// made by MathExpr reference, so the closest parent in this subtree is returned.
        /// </summary>
        public SymExpression Parent(SymExpression subExpr)
        {
            if(subExpr != null)
            {
                foreach(var param in DisplayExpr.Parameters)
                {
                    if(param.MExpr.MathExpr == subExpr.MathExpr)
                    {
                        return this;
                    }
                }
                foreach(var param in DisplayExpr.Parameters)
                {
                    var foundExpr = param.MExpr.Parent(subExpr);
                    if(foundExpr != null)
                    {
                        return foundExpr;
                    }
                }
            }
            return null;
        }
        public SymExpression Find(MathOnlyObj mathExpr)
        {
            // Matches by reference identity and searches depth first, returning the first hit.
            if(MathExpr == mathExpr)
            {
                return this;
            }
            foreach(var param in DisplayExpr.Parameters)
            {
                var symExpr = param.MExpr.Find(mathExpr);
                if(symExpr != null)
                {
                    return symExpr;
                }
            }
            return null;
        }
        public ParamDispObj FindParameter(MathOnlyObj mathExpr)
        {
            // Unlike Parent, each parameter's whole subtree is searched before the next parameter
            // is checked.
            foreach(var param in DisplayExpr.Parameters)
            {
                if(param.MExpr.MathExpr == mathExpr)
                {
                    return param;
                }
                var symExpr = param.MExpr.FindParameter(mathExpr);
                if(symExpr != null)
                {
                    return symExpr;
                }
            }
            return null;
        }
        public MathObj FindParent(MathOnlyObj mathExpr)
        {
            foreach(var param in DisplayExpr.Parameters)
            {
                if(param.MExpr.MathExpr == mathExpr)
                {
                    // Returns the display MathObj that owns the matching parameter, not the
                    // SymExpression.
                    return DisplayExpr;
                }
                var retVal = param.MExpr.FindParent(mathExpr);
                if(retVal != null)
                {
                    return retVal;
                }
            }
            return null;
        }
        public SymExpression GetSubExpr(EditType editMode)
        {
            // The order of precedence is a caret mark on this expression, then the text source's
            // answer for the edit mode, then the first match among the parameters in depth-first
            // order.
            if(MathExpr.HasHighlightMark(MarkType.Caret))
            {
                return this;
            }
            if(DisplayExpr.TextSource != null && DisplayExpr.TextSource.IsSubExpr(editMode, MathExpr))
            {
                return this;
            }
            foreach(var param in DisplayExpr.Parameters)
            {
                var retVal = param.MExpr.GetSubExpr(editMode);
                if(retVal != null)
                {
                    return retVal;
                }
            }
            return null;
        }
        public override void UpdateHighlightDisplay(EditType editMode)
        {
            // A changed text highlight forces a visual update only in text mode; the text source's
            // edit mode is updated in every case.
            if(DisplayExpr.TextSource != null)
            {
                if(DisplayExpr.TextSource.UpdateHighlight(MathExpr))
                {
                    if(editMode == EditType.Text)
                    {
                        SetVisualChanged();
                    }
                }
                DisplayExpr.TextSource.UpdateEditMode(editMode);
            }
            SetBackgroundColor(editMode);
            SetHighlightFrame(editMode);
            // Parameters without a display object are skipped.
            foreach(var param in DisplayExpr.Parameters)
            {
                if(param.MExpr.DisplayExpr != null)
                {
                    param.MExpr.UpdateHighlightDisplay(editMode);
                }
            }
        }
        private void SetHighlightFrame(EditType editMode)
        {
            // The dashed frame, 3 units drawn and 5 skipped, appears only in text mode on a
            // highlighted expression whose caret is not placed as text.
            if(IsHighlighted() && editMode == EditType.Text)
            {
                if(DisplayExpr.TextSource == null || !DisplayExpr.TextSource.PositionCaretAsText)
                {
                    Color color = DisplayExpr.GetColor(ColorLocation.TextHighlightFrame);
                    var dashStyle = new DashStyle(new double[] { 3, 5 }, 0);
                    var frame = new FrameAdorner(DisplayExpr.Group, 1, color, 2, dashStyle);
                    // The group's adorners are cleared on every path, so any other adorner on the
                    // group is removed too.
                    DisplayExpr.Group.ClearAdorners();
                    DisplayExpr.Group.AddAdorner(frame);
                    return;
                }
            }
            DisplayExpr.Group.ClearAdorners();
        }
        private void SetBackgroundColor(EditType editMode)
        {
            // The old highlight background is removed first, so backgrounds do not pile up and an
            // unhighlighted expression is left with none.
            DisplayExpr?.RemoveBackground(NamesStyleSheets.Highlight);
            if(IsHighlighted())
            {
                Color backgroundColor = Colors.Transparent;
                switch(editMode)
                {
                    case EditType.Expression:
                        backgroundColor = DisplayExpr.GetColor(ColorLocation.ExprHighlightBackground);
                        break;
                    case EditType.Name:
                        backgroundColor = DisplayExpr.GetColor(ColorLocation.NameHighlightBackground);
                        break;
                    case EditType.Text:
                        // A text-mode selection color is used only for a range selection on an
                        // expression without a text source; a text source paints its own
                        // selection, and a caret-only highlight gets the unhighlighted color.
                        backgroundColor = IsShiftHighlighted() && DisplayExpr.TextSource == null ? DisplayExpr.GetColor(ColorLocation.TextHighlightBackground) :
                            DisplayExpr.GetColor(ColorLocation.UnhighlightedBackground);
                        break;
                }
                DisplayExpr.AddBackground(NamesStyleSheets.Highlight, backgroundColor);
                if(DisplayExpr.VisualHighlight != null)
                {
                    DisplayExpr.VisualHighlight.HasChanged = true;
                }
            }
        }
        /// <summary>
        /// The clear always reaches every parameter, even when this expression has no highlight of
        /// its own.
        /// </summary>
        public override void ClearHighlight()
        {
            if(MathExpr.HasHighlight())
            {
                MathExpr.ClearHighlight();
                SetVisualHighlightChanged();
            }
            if(DisplayExpr != null)
            {
                foreach(var param in DisplayExpr.Parameters)
                {
                    param.MExpr.ClearHighlight();
                }
            }
        }
        // This function is called to set highlighting for the current expression in editing text.
        // This could be adding all of it when its last child is deleted.
        public override void SetHighlight(bool highlight)
        {
            // Acts only when the state actually changes; setting a highlight that already exists,
            // or clearing a missing one, does nothing.
            if(highlight)
            {
                if(!MathExpr.HasHighlight())
                {
                    MathExpr.SetHighlightProperty(1);  // The 1 means that this command is from a delete
                                                       // the last parameter.
                    SetVisualHighlightChanged();
                    return;
                }
            }
            else
            {
                if(MathExpr.HasHighlight())
                {
                    MathExpr.ClearHighlight();
                    SetVisualHighlightChanged();
                    return;
                }
            }
        }
        public override bool HasHighlight()
        {
            return MathExpr.HasHighlight();
        }
        /// <summary>
        /// True only when the highlight covers a range. For example, start 2 and end 5 give true,
        /// while start 3 and end 3 is a plain caret.
        /// </summary>
        private bool IsShiftHighlighted()
        {
            var highlight = MathExpr.Properties.Get(PropertyType.Highlight).SingleOrDefault() as HighlightProperty;
            return highlight != null && highlight.HighlightStart != highlight.HighlightEnd;
        }
        /// <summary>
        /// Climbs from expr, recording its index at each container level, stops after reaching
        /// container, and reverses the list into top-down order. Example: expr at index 2 inside B,
        /// with B at index 1 inside container, gives 2, 1, which becomes the path 1, 2. If
        /// container is not an ancestor, the walk goes up to the topmost container.
        /// </summary>
        private static MathLocation GetContainerLocation(ExpressionContainer container, SymExpression expr)
        {
            var numbers = new List<int>();
            PositionedPaintObj child = expr;
            ExpressionContainer parent = child.ParentObj as ExpressionContainer;
            while(parent != null)
            {
                numbers.Add(parent.IndexOf(child));
                child = parent;
                if(parent == container)
                {
                    break;
                }
                parent = parent.ParentObj as ExpressionContainer;
            }
            var retVal = new MathLocation();
            numbers.Reverse();
            foreach(int number in numbers)
            {
                retVal = retVal.Add(number);
            }
            return retVal;
        }
        private HighlightMark BuildUpdateHighlightMark(HighlightContainerMark mark)
        {
            // The mark is copied only when its container path resolves to this very object.
            if(mark.Container.GetItem(mark.ContainerLocation) == this)
            {
                return new HighlightMark(mark, mark.WhichMark);
            }
            return null;
        }
        public bool ClearChangedKeys(HashSet<int> changedNames)
        {
            bool changed = false;
            if(MathExpr.ContainsChangedName(changedNames))
            {
                RenderKey = null;
                changed = true;
            }
            // Every parameter is visited even after a change is found, so all affected render keys
            // are cleared.
            foreach(var param in DisplayExpr.Parameters)
            {
                if(param.MExpr.ClearChangedKeys(changedNames))
                {
                    changed = true;
                }
            }
            return changed;
        }
        // This function looks a little tricky. The tricky part is that if it finds the expression
        //    it returns true, but it also update the location in the offset parameter.
        public bool GetLocation(SymExpression expr, ref Point offset)
        {
            // Each level on the path adds its own top-left corner. Example: a target at (5,3)
            // inside a parent at (100,40) adds (105,43) to offset.
            if(expr == this)
            {
                offset.X += GetCornerX(DispBoxCorner.TL);
                offset.Y += GetCornerY(DispBoxCorner.TL);
                return true;
            }
            else
            {
                foreach(var param in DisplayExpr.Parameters)
                {
                    if(param.MExpr.GetLocation(expr, ref offset))
                    {
                        offset.X += GetCornerX(DispBoxCorner.TL);
                        offset.Y += GetCornerY(DispBoxCorner.TL);
                        return true;
                    }
                }
            }
            return false;
        }
        public bool HighlightWord(CaretDisplayObj caret)
        {
            // A returned character position of 0 or less counts as no word, and the caret is left
            // unchanged.
            int charPos = highlighter.HighlightWord();
            if(charPos > 0)
            {
                caret.SetCaretPosition(charPos);
                caret.XPos = caret.X;
                return true;
            }
            return false;
        }
        public double GetCaretSize(int charPos)
        {
            double retVal = 0;
            var textSource = DisplayExpr.TextSource;
            if(textSource != null)
            {
                retVal = textSource.GetCaretSize(charPos);
            }
            // A size of 0, or no text source at all, falls back to the default text height.
            if(retVal == 0)
            {
                retVal = GetDefaultTextSourceSize().Height;
            }
            return retVal;
        }
        public int GetCaretPosition(Point position)
        {
            int retVal = 1;
            var textSource = DisplayExpr.TextSource;
            if(textSource != null)
            {
                // The text source receives the point relative to this expression's absolute
                // origin.
                Point pos = new Point(position.X - AbsX, position.Y - AbsY);
                retVal = textSource.GetCaretPosition(pos);
            }
            else
            {
                // Without a text source the box has two caret positions, split at its middle.
                // Example: AbsX 100 and XSize 40 give a threshold of 120, so x 110 gives 0 and x
                // 130 gives 1.
                int threshold = (int)(AbsX + XSize / 2);
                if(position.X < threshold)
                {
                    retVal = 0;
                }
            }
            return retVal;
        }
        public bool SetCaretPosition(CaretDisplayObj caret)
        {
            bool retVal = false;
            // The caret's owner is set even when DisplayExpr is null, and in that case the method
            // returns false.
            caret.SetNewOwner(this);
            if(DisplayExpr != null)
            {
                if(DisplayExpr.TextSource != null && DisplayExpr.TextSource.PositionCaretAsText)
                {
                    int index = DisplayExpr.TextSource.GetCaretPosition(MathExpr);
                    caret.SetCaretPosition(index);
                }
                else
                {
                    var mark = HighlightMark.GetMark(MathExpr, MathExpr, MarkType.Caret);
                    if(mark != null)
                    {
                        caret.SetCaretPosition(mark.TextPosition);
                    }
                    else
                    {
                        // With no caret mark stored, the caret goes to position 0.
                        caret.SetCaretPosition(0);
                    }
                }
                retVal = true;
            }
            return retVal;
        }
        public HighlightMark BuildHighlightMark(SymExpression clickedExpr, Point position)
        {
            MathLocation location;
            if(clickedExpr != null)
            {
                // The location is the path from this expression's math object to the clicked one.
                location = MathLocation.Create(MathExpr, clickedExpr.MathExpr);
                var textSource = clickedExpr.DisplayExpr.TextSource;
                if(textSource != null && textSource.PositionCaretAsText)
                {
                    Point pos = new Point(position.X - clickedExpr.AbsX, position.Y - clickedExpr.AbsY);
                    int charPos = textSource.GetCaretPosition(pos);
                    var textMark = textSource.BuildCaretMark(clickedExpr.MathExpr, charPos);
                    if(textMark != null)
                    {
                        return textMark;
                    }
                }
            }
            else
            {
                location = new MathLocation();
            }
            // When no text mark can be built, the caret mark is placed at character 0 at that
            // location, or at the root when nothing was clicked.
            return new HighlightMark(MathExpr, location, 0, MarkType.Caret);
        }
        public HighlightMark BuildCaretMark(int charPos)
        {
            return highlighter.BuildCaretMark(charPos);
        }
        /// <summary>
        /// These arrow, Home, End and mouse handlers pass straight through to the TextHighlighter
        /// created in the constructor.
        /// </summary>
        public bool LeftArrowNone()
        {
            return highlighter.LeftArrowNone();
        }
        public bool RightArrowNone()
        {
            return highlighter.RightArrowNone();
        }
        public bool LeftArrowShift()
        {
            return highlighter.LeftArrowShift();
        }
        public bool RightArrowShift()
        {
            return highlighter.RightArrowShift();
        }
        public bool LeftArrowCtrl()
        {
            return highlighter.LeftArrowCtrl();
        }
        public bool RightArrowCtrl()
        {
            return highlighter.RightArrowCtrl();
        }
        public bool LeftArrowCtrlShift()
        {
            return highlighter.LeftArrowCtrlShift();
        }
        public bool RightArrowCtrlShift()
        {
            return highlighter.RightArrowCtrlShift();
        }
        public bool UpArrowNone(double caretPos)
        {
            return highlighter.UpArrowNone(caretPos);
        }
        public bool DownArrowNone(double caretPos)
        {
            return highlighter.DownArrowNone(caretPos);
        }
        public bool UpArrowShift(double caretPos)
        {
            return highlighter.UpArrowShift(caretPos);
        }
        public bool DownArrowShift(double caretPos)
        {
            return highlighter.DownArrowShift(caretPos);
        }
        public bool HomeNone()
        {
            return highlighter.HomeNone();
        }
        public bool EndNone()
        {
            return highlighter.EndNone();
        }
        public bool HomeShift()
        {
            return highlighter.HomeShift();
        }
        public bool EndShift()
        {
            return highlighter.EndShift();
        }
        public bool MouseLeftUpNoneCaret(Point position)
        {
            return highlighter.MouseLeftUpNoneCaret(position);
        }
        public SymExpression GetSubExprAtExpressionMode(Point position)
        {
            // The parameter under the point is preferred; otherwise this expression is used if the
            // point is inside its own box, and otherwise the result is null.
            var nearestParam = DisplayExpr.GetParameterAt(position, position);
            if(nearestParam == null)
            {
                if(InBox(position))
                {
                    nearestParam = this;
                }
            }
            return nearestParam;
        }
        public SymExpression GetSubExprAtTextMode(Point position)
        {
            var subExpr = GetSubExprAtExpressionMode(position);
            if(subExpr != null)
            {
                // The nearest text parameter is taken, and then its nearest text parameter, so at
                // most two levels are descended.
                var nearestTextChild = GetNearestIsTextChild(subExpr, position);
                if(nearestTextChild != null)
                {
                    var nearestTextGrandChild = GetNearestIsTextChild(nearestTextChild, position);
                    return nearestTextGrandChild ?? nearestTextChild;
                }
                if(IsTextObject(subExpr) || IsParagraph(subExpr))
                {
                    return subExpr;
                }
                while(subExpr != null)
                {
                    // Climbs through math parents until it reaches a text object or paragraph, and
                    // then prefers that ancestor's nearest text child. Reaching the root returns
                    // the last expression; a parent not found in this tree ends the loop with
                    // null.
                    var parentMath = MathExpr.Parent(subExpr.MathExpr);
                    if(parentMath == null)
                    {
                        return subExpr;
                    }
                    subExpr = Find(parentMath);
                    if(IsTextObject(subExpr) || IsParagraph(subExpr))
                    {
                        var nearestTextChild2 = GetNearestIsTextChild(subExpr, position);
                        return nearestTextChild2 ?? subExpr;
                    }
                }
            }
            return subExpr;
        }
        private static SymExpression GetNearestIsTextChild(SymExpression expr, Point position)
        {
            ParamDispObj nearestParam = null;
            double minDistance = double.MaxValue;
            // Distance is measured vertically to each parameter's midpoint, and only text
            // parameters count. Example: midpoints 10 and 40 with a point at Y 30 give distances
            // 20 and 10, so the second parameter wins. On a tie the first parameter is kept
            // because the comparison is strict.
            foreach(var param in expr.DisplayExpr.Parameters)
            {
                double paramMid = param.AbsY + param.YSize / 2;
                if(param.IsText && Math.Abs(position.Y - paramMid) < minDistance)
                {
                    minDistance = Math.Abs(position.Y - paramMid);
                    nearestParam = param;
                }
            }
            if(nearestParam == null)
            {
                return null;
            }
            return nearestParam.MExpr;
        }
    }
}
