/*
 * Base for the drawing visuals that paint display objects. Each instance gets a sequential ID,
 * holds the object it paints, and carries a scale-then-translate transform so subclasses can draw
 * in local coordinates. RenderMathObj and RenderGroup walk the object tree. They expand parameters
 * into the parameter's own expression, send children at this visual's scale to RenderChild in the
 * open DrawingContext, and give children at another scale their own ScaledVisual. The draw helpers
 * subtract this visual's absolute position from each part's position and divide by the scale,
 * because the transform adds both back.
 */
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    public abstract class SymVisualBase : DrawingVisual
    {
        public event ChangeEventHandler OnChange;
        protected TranslateTransform translate;
        protected ScaleTransform scale;
        protected abstract void Render();

        /// <summary>
        /// Shared counter for ID: the first visual gets 0 and each later one the next number.
        /// </summary>
        private static int nextId = 0;
        public int ID;

        protected VisualPaintObj displayObject;

        public SymVisualBase(VisualPaintObj displayObject)
        {
            this.displayObject = displayObject;
            ID = nextId++;
            InitializeTransform();
        }

        protected void OnChangeInvoke()
        {
            OnChange?.Invoke();
        }

        public virtual void UpdateDisplayObject(VisualPaintObj displayObject)
        {
            this.displayObject = displayObject;
        }

        public Rect GetDispRect()
        {
            return displayObject.GetDispRect();
        }

        /// <summary>
        /// Detaches the visual from a parent that implements IVisualConnector, then drops the
        /// display object and transform, so the visual no longer has an object to draw.
        /// </summary>
        public void Disconnect()
        {
            if(Parent is IVisualConnector connector)
            {
                connector.RemoveVisual(this);
            }
            displayObject = null;
            Transform = null;
        }

        protected virtual void InitializeTransform()
        {
            TransformGroup transformGroup = new TransformGroup();

            if (displayObject != null)
                translate = new TranslateTransform(displayObject.GetCornerX(DispBoxCorner.TL), displayObject.GetCornerY(DispBoxCorner.TL));
            else translate = new TranslateTransform();

            scale = new ScaleTransform(1, 1);
             
            // TransformGroup applies its children in order: content is first scaled about the
            // origin and then moved, so the translation itself is not scaled.
            transformGroup.Children.Add(scale);
            transformGroup.Children.Add(translate);

            Transform = transformGroup;
        }

        protected void RenderMathObj(DrawingContext dc, MathObj expr)
        {
            // The order of the checks matters. A parameter is always expanded, a group is always
            // drawn in this context whatever its scale, and only the remaining children are tested
            // against the scale.
            foreach (var child in expr.Group)
            {
                if (child is ParamDispObj param)
                {
                    RenderParameter(dc, child);
                    continue;
                }
                if(child is MathGroupObj)
                {
                    RenderChild(dc, child);
                    continue;
                }
                if (child.MatchesScale(scale))
                {
                    RenderChild(dc, child);
                    continue;
                }
                RenderScaledChild(child);
            }
        }

        protected void RenderScaledChild(MathDispObj childObj)
        {
            // The offset is relative to this visual's absolute position, so a child at AbsX 130
            // inside a visual at 100 gets an x offset of 30.
            double xOffset = childObj.AbsX - displayObject.AbsX;
            double yOffset = childObj.AbsY - displayObject.AbsY;
            ScaledVisual scaledObj = new ScaledVisual(xOffset, yOffset, childObj);
            Children.Add(scaledObj);
        }

        protected void RenderChild(DrawingContext dc, VisualPaintObj child)
        {
            // Types are tested in this order and the first match draws. A child of none of these
            // types draws nothing.
            if(child is MathGroupObj group)
            {
                RenderGroup(dc, group);
                return;
            }
            if(child is PelvetroLineObj line)
            {
                RenderLine(dc, line);
                return;
            }
            if(child is SymStrObj symbol)
            {
                RenderSymbol(dc, symbol);
                return;
            }
            if(child is TextDispObj text)
            {
                RenderText(dc, text);
                return;
            }
            if(child is NameDispObj nameDispObj)
            {
                RenderText(dc, nameDispObj);
                return;
            }
            if (child is ValueDispObj valueDispObj)
            {
                RenderText(dc, valueDispObj);
                return;
            }
            if(child is ImageDispObj image)
            {
                RenderImage(dc, image);
                return;
            }
            if(child is GridDispObj gridObj)
            {
                RenderGrid(dc, gridObj);
                return;
            }
            if(child is ParagraphDispObj paragraphObj)
            {
                RenderParagraph(dc, paragraphObj);
            }
        }

        /// <summary>
        /// Draws the grid lines first and the parameters after, so parameter content lies over the
        /// lines. Line points are relative to the grid's parent object and are shifted by that
        /// parent's offset from this visual.
        /// </summary>
        protected void RenderGrid(DrawingContext dc, GridDispObj gridObj)
        {
            //First Draw Grid Lines
            double xOffset = gridObj.ParentObj.AbsX - displayObject.AbsX;
            double yOffset = gridObj.ParentObj.AbsY - displayObject.AbsY;
            foreach (GridLine gridLine in gridObj.Lines)
            {
                Point start = gridLine.GetStartPoint();
                Point end = gridLine.GetEndPoint();
                start.X += xOffset;
                start.Y += yOffset;
                end.X += xOffset;
                end.Y += yOffset;
                ResourceManager.DrawLine(dc, start, end, gridLine);
            }
            //Then Draw Parameters
            foreach (ParamDispObj param in gridObj.Parameters)
            {
                RenderParameter(dc, param);
            }
        }

        protected virtual void RenderImage(DrawingContext dc, ImageDispObj imageObj)
        {
            if (imageObj.Image != null)
            {
                // The image is placed at its own position and size, with no offset from this
                // visual.
                Rect dispRect = new Rect(imageObj.XImagePos, imageObj.YImagePos,
                    imageObj.XImageSize, imageObj.YImageSize);
                dc.DrawImage(imageObj.Image, dispRect);
            }
        }

        protected void RenderSymbol(DrawingContext dc, SymStrObj symbol)
        {
            TotalTimer timer = SymTimer.StartTotal("RenderSymbols");
            // Dividing by the scale undoes the visual's ScaleTransform: an offset of 20 with
            // ScaleX 2 draws the symbol at 10, which the transform maps back to 20.
            double xOffset = symbol.AbsX - displayObject.AbsX;
            double yOffset = symbol.AbsY - displayObject.AbsY;
            symbol.Draw(dc, new Point(xOffset / scale.ScaleX, yOffset / scale.ScaleY));
            timer.Stop();
        }

        private void RenderLine(DrawingContext dc, PelvetroLineObj lineObj)
        {
            // Line points are relative to the line's parent object. The shifted point is divided
            // by the line's own Scale, not by this visual's scale.
            PaintObj parent = lineObj.ParentObj;
            double xOffset = parent.AbsX - displayObject.AbsX;
            double yOffset = parent.AbsY - displayObject.AbsY;
            Point start = new((lineObj.StartPoint.X + xOffset) / lineObj.Scale, (lineObj.StartPoint.Y + yOffset) / lineObj.Scale);
            Point end = new Point((lineObj.EndPoint.X + xOffset) / lineObj.Scale, (lineObj.EndPoint.Y + yOffset) / lineObj.Scale);
            ResourceManager.DrawLine(dc, start, end, lineObj);
        }


        protected void RenderGroup(DrawingContext dc, MathGroupObj group)
        {
            foreach (var child in group)
            {
                if (child is ParamDispObj param)
                {
                    RenderParameter(dc, param);
                    continue;
                }
                // Unlike RenderMathObj, this loop has no special case for nested groups, so a
                // group at another scale becomes a ScaledVisual.
                if (child.MatchesScale(scale))
                {
                    RenderChild(dc, child);
                    continue;
                }
                RenderScaledChild(child);
            }
        }

        private void RenderText(DrawingContext dc, EditableTextDispBase textObj)
        {
            double xOffset = textObj.AbsX - displayObject.AbsX;
            double yOffset = textObj.AbsY - displayObject.AbsY;
            textObj.Draw(dc, new Point(xOffset / scale.ScaleX, yOffset / scale.ScaleY));
        }

        protected void RenderParameter(DrawingContext dc, MathDispObj child)
        {
            // Only parameter objects are expanded and any other child is ignored. The parameter's
            // display expression is drawn into the same context, so nested parameters recurse.
            if (child is ParamDispObj param)
            {
                RenderMathObj(dc, param.MExpr.DisplayExpr);
            }
        }

        protected void RenderParagraph(DrawingContext dc, ParagraphDispObj paragraphObj)
        {
            double xOffset = paragraphObj.AbsX - displayObject.AbsX;
            double yOffset = paragraphObj.AbsY - displayObject.AbsY;
            // The paragraph text is drawn first and each embedded parameter is drawn over it.
            paragraphObj.Draw(dc, new Point(xOffset / scale.ScaleX, yOffset / scale.ScaleY));
            foreach(ParamDispObj param in paragraphObj.Parameters)
            {
                RenderParameter(dc, param);
            }
        }
    }
}
