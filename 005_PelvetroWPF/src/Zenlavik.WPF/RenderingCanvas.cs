/*
 * A panel that shows a single REVisualBase as its only visual child, scaled by an integer Scale
 * through the panel's LayoutTransform. Assigning VisualObject unsubscribes from the old object's
 * OnChange event and detaches that object. It then subscribes to the new object, takes it from any
 * RenderingCanvas that held it, adds it to this panel's trees and asks it to update. Each OnChange
 * resizes the panel from the object's XSize and YSize and requests a new measure pass, which
 * reports the object's transformed bounds.
 */
using Zenlavik.VisualDisplay;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlavik.WPF
{
    public class RenderingCanvas : Panel
    {

        #region Transformation Properties

        /// <summary>
        /// Defaults to 1. A change reaches the existing ScaleTransform through UpdateTransform,
        /// which does nothing until a visual object has been set.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
              "Scale", typeof(int), typeof(RenderingCanvas),
              new PropertyMetadata(1, new PropertyChangedCallback(IsTransformChangedCallback)));

        public static readonly DependencyProperty VisualObjectProperty = DependencyProperty.Register(
          "VisualObject", typeof(REVisualBase), typeof(RenderingCanvas),
          new PropertyMetadata(null, new PropertyChangedCallback(IsVisualObjectChangedCallback)));

        private static void IsTransformChangedCallback(
          DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RenderingCanvas canvas = obj as RenderingCanvas;
            if (canvas != null)
            {
                canvas.UpdateTransform();
            }
        }

        private static void IsVisualObjectChangedCallback(
          DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RenderingCanvas canvas = obj as RenderingCanvas;
            if (canvas != null)
            {

                REVisualBase oldMath = e.OldValue as REVisualBase;
                if (oldMath != null)
                {
                    oldMath.OnChange -= canvas.VisualChange;
                    canvas.Clear();
                }

                // Despite its name, this local holds the newly assigned object.
                REVisualBase oldValue = e.NewValue as REVisualBase;
                if (oldValue != null)
                {
                    oldValue.OnChange += canvas.VisualChange;
                    canvas.VisualObjectChanged();
                }
            }
        }

        public int Scale
        {
            get { return (int)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public REVisualBase VisualObject
        {
            get { return (REVisualBase)GetValue(VisualObjectProperty); }
            set { SetValue(VisualObjectProperty, value); }
        }

        #endregion

        const int minSize = 10;

        protected REVisualBase visualObject;

        protected ScaleTransform scaleTransform;
        protected TranslateTransform translateTransform;

        /// <summary>
        /// Maps a point in panel coordinates into the visual object's own coordinates through the
        /// inverse of its Transform.
        /// </summary>
        internal Point PositionInExpression(Point position)
        {
            return visualObject.Transform.Inverse.Transform(position);
        }

        /// <summary>
        /// The panel has at most one visual child, so the count is 1 or 0 and GetVisualChild
        /// returns a visual only for index 0.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return (visualObject != null) ? 1 : 0; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0 && visualObject != null)
            {
                {
                    return visualObject;
                }
            }
            return null;
        }

        /// <summary>
        /// layout and size the panel
        /// </summary>
        /// <param name="availableSize">the dimensions within which the panel must fit</param>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (visualObject != null)
            {
                Rect bounds = GetBounds(visualObject);
                if (!(bounds == Rect.Empty))
                {
                    // The size reaches to the right and bottom edges, so any offset of the content
                    // from the origin counts as space inside the panel.
                    return new Size(bounds.Right, bounds.Bottom);
                }
                else
                {
                    return new Size(minSize, minSize);
                }
            }
            else
            {
                return new Size(minSize, minSize);
            }
        }

        private void VisualObjectChanged()
        {
            visualObject = VisualObject;
            BuildTransform();
            // A WPF visual can have only one visual parent, so the object is first removed from
            // the RenderingCanvas that currently holds it.
            if (visualObject.Parent != null)
            {
                RenderingCanvas canvas = visualObject.Parent as RenderingCanvas;
                canvas.RemoveVisualChild(visualObject);
            }
            AddVisualChild(visualObject);
            AddLogicalChild(visualObject);
            InvalidateMeasure();
            visualObject.Update();

        }

        private void VisualChange()
        {
            UpdateSize();
            InvalidateMeasure();
        }

        private Rect GetBounds(ContainerVisual visual)
        {
            // Content and descendant bounds are merged in the visual's own coordinates and then
            // mapped through its Transform, so the measure uses where the content appears in the
            // panel.
            Rect bounds = visual.ContentBounds;
            bounds.Union(visual.DescendantBounds);

            if (visual.Transform != null)
            {
                bounds = visual.Transform.TransformBounds(bounds);
            }
            return bounds;
        }

        private void BuildTransform()
        {
            // Scale is used for both axes, so a Scale of 2 doubles the panel's laid-out width and
            // height.
            scaleTransform = new ScaleTransform(Scale, Scale);
            TransformGroup tg = new TransformGroup();
            tg.Children.Add(scaleTransform);

            LayoutTransform = tg;
            UpdateSize();
        }

        private void UpdateTransform()
        {
            if (visualObject != null)
            {
                if (scaleTransform != null)
                {
                    scaleTransform.ScaleX = Scale;
                    scaleTransform.ScaleY = Scale;
                }
                UpdateSize();
            }
        }

        private void UpdateSize()
        {
            // The minSize margin is added to each side. An object of 90 by 40 gives a panel of 100
            // by 50 before Scale is applied.
            Width = visualObject.XSize + minSize;
            Height = visualObject.YSize + minSize;
        }

        private void Clear()
        {
            if (visualObject != null)
            {
                // Errors while detaching are swallowed, so the measure is still invalidated and
                // the field is still cleared.
                try
                {
                    RemoveVisualChild(visualObject);
                    RemoveLogicalChild(visualObject);
                }
                catch { }
                InvalidateMeasure();
            }
            visualObject = null;
        }
    }
}
