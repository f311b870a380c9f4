/*
 * Hosts DrawingVisual objects directly as visual and logical children of a Panel. The visuals list
 * is the only record of those children, so VisualChildrenCount and GetVisualChild read from it. A
 * visual belongs to at most one canvas: AddVisual detaches it from a previous DrawingCanvas first,
 * and RemoveVisual forwards to whichever canvas owns it. Measuring takes the union of the bounds
 * of every visual that is not a MarginVisual and adds padding, and both point and region hit tests
 * are supported.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pelvetro.VisualDisplay;
namespace Pelvetro.WPF;
/// <summary>
/// Control for hosting of drawing visuals.  Views are hosted here.  DrawingContext is what we prefer in WPF.
/// </summary>
public class DrawingCanvas:Panel,IVisualConnector
{
   
    
        /// <summary>
        /// Floor for the measured size when the content is tiny or there are no visuals.
        /// </summary>
        const int minSize = 10;

        protected int extraSizeVertical = 600;
        protected int extraSizeHorizontal = 100;
    /// <summary>
    /// List order is child index order, so later entries draw on top of earlier ones.
    /// </summary>
    protected List<DrawingVisual> visuals = new List<DrawingVisual>();
       /// <summary>
       /// One reused buffer. GetVisuals returns this same list instance, and the next call clears
       /// it.
       /// </summary>
       private readonly List<DrawingVisual> hits = new List<DrawingVisual>();
        
        /// <summary>
        /// New instance.
        /// </summary>
        public DrawingCanvas()
            : base()
        {
            SnapsToDevicePixels = true;
        }
        /// <summary>
        /// Remove the visuals without throwing an exception.
        /// </summary>
        public void Shutdown()
        {
            foreach (var dv in visuals)
            {
                if (dv.Parent == this)
                {
                    RemoveVisualChild(dv);
                }

            }
            visuals.Clear();
        }
        /// <summary>
        /// Gets the number of children - required for VisualCollection.
        /// </summary>
        protected override int VisualChildrenCount => visuals.Count;



        /// <summary>
        /// Returns the child visual at a given index.  Returns null if out of range.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= visuals.Count) return null;
            return visuals[index];

        }

        /// <summary>
        /// Overrides measure to also handle views that are out of bounds.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
 
         // Visuals with infinite or NaN bounds, as well as MarginVisual entries, are skipped. The
         // first valid bounds seed the union so that the default empty Rect at the origin is not
         // merged in.
         Size sz;
            if (visuals.Count > 0)
            {
                var rect = new Rect();
                var first = true;

                for (var i = 0; i < visuals.Count; i++)
                {
                    var drawingVisual = visuals[i];
                    if (drawingVisual is MarginVisual)
                    {
                        continue;
                    }

                    var bounds = GetBounds(drawingVisual);
                    if (!double.IsInfinity(bounds.Height) && !double.IsInfinity(bounds.Width)
                                                          && !double.IsNaN(bounds.Height) &&
                                                          !double.IsNaN(bounds.Width))
                    {
                        if (first)
                        {
                            rect = bounds;
                            first = false;
                        }
                        else
                        {
                            rect = Rect.Union(rect, bounds);
                        }
                    }
                }


                // The padding is added to both edges. For example, a union ending at right 200 and
                // bottom 300 with extraSizeVertical 600 measures 800 by 900, and then the clamps
                // below apply.
                sz = new Size(Math.Max(minSize, rect.Right + this.extraSizeVertical), Math.Max(minSize, rect.Bottom + this.extraSizeVertical));
            }
            else
            {
                sz = new Size(minSize, minSize);
            }


            // Sizes are kept at 1 or more and then capped at the available size, which is infinite
            // inside a scroll viewer, so there the padded size is returned unchanged.
            if (double.IsNaN(sz.Height) || sz.Height <= 1)
            {
                sz.Height = 1;
            }
            if (double.IsNaN(sz.Width) || sz.Width <= 1)
            {
                sz.Width = 1;
            }
            if (sz.Height > availableSize.Height)
            {
                sz.Height = availableSize.Height;
            }
            if (sz.Width > availableSize.Width)
            {
                sz.Width = availableSize.Width;
            }
            return sz;

        }


        /// <summary>
        /// Get a rectangle that bounds the contents of the visual.
        /// </summary>
        private Rect GetBounds(ContainerVisual visual)
        {

            // Combines the visual's own drawing with its descendants, then maps the result through
            // the visual's transform into the canvas's coordinate space.
            var rect = visual.ContentBounds;
            rect.Union(visual.DescendantBounds);
            if (visual.Transform != null)
            {
                rect = visual.Transform.TransformBounds(rect);
            }

            return rect;

        }


      

        /// <summary>
        /// Add a visual to this visual collection.
        /// </summary>
        public void AddVisual(DrawingVisual visual)
        {
            // WPF refuses to add a visual that already has a visual parent, so it is first removed
            // from its previous DrawingCanvas. A parent of any other type is not handled here.
            var parent = visual.Parent as DrawingCanvas;
            if (parent != null)
            {
                parent.RemoveVisual(visual);
            }
            visuals.Add(visual);
            AddVisualChild(visual);
            AddLogicalChild(visual);

        }

        /// <summary>
        /// Remove a visual from the collection if it is in it.
        /// </summary>
        /// <param name="visual"></param>
        public void RemoveVisual(DrawingVisual visual)
        {

            // When another DrawingCanvas owns the visual, the call is forwarded there. A visual
            // with no parent, or one owned by something else, is left alone.
            if (visual.Parent == this)
            {
                visuals.Remove(visual);
                RemoveVisualChild(visual);
                RemoveLogicalChild(visual);
                return;
            }

            var parent = visual.Parent as DrawingCanvas;
            if (parent != null)
            {
                parent.RemoveVisual(visual);
            }

        }

        /// <summary>
        /// remove all visuals.
        /// </summary>
        public void Clear()
        {
            // Unlike Shutdown, this also removes the logical children and requests a new measure
            // pass.
            foreach (Visual nxt in visuals)
            {
                RemoveVisualChild(nxt);
                RemoveLogicalChild(nxt);
            }
            visuals.Clear();
            InvalidateMeasure();
        }

        /// <summary>
        /// Get the visual at a given point.
        /// </summary>
        public DrawingVisual GetVisual(Point point)
        {
            // Returns the topmost visual under the point, or null when nothing is hit or the hit
            // is not a DrawingVisual.
            var hitTestResult = VisualTreeHelper.HitTest(this, point);
            return hitTestResult?.VisualHit as DrawingVisual;

        }


      
        /// <summary>
        /// Collects only the DrawingVisuals that lie fully inside region; visuals that merely
        /// overlap it are left out.
        /// </summary>
        public List<DrawingVisual> GetVisuals(Geometry region)
        {
            hits.Clear();
            var hitTestParameters = new GeometryHitTestParameters(region);
            var hitTestResultCallback = new HitTestResultCallback(HitTestCallback);
            VisualTreeHelper.HitTest(this, null, hitTestResultCallback, hitTestParameters);
            return hits;
        }

        private HitTestResultBehavior HitTestCallback(HitTestResult result)
        {
            // Each result can be cast to GeometryHitTestResult because the test is started with
            // GeometryHitTestParameters. Returning Continue makes the hit test visit every visual.
            var hit = (GeometryHitTestResult) result;
            var visual = result.VisualHit as DrawingVisual;
            if (visual != null && hit.IntersectionDetail == IntersectionDetail.FullyInside)
            {
                hits.Add(visual);
            }
            return HitTestResultBehavior.Continue;
        }


      
    }
