using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// Base class for visuals bound to a paint object. Each visual keeps its own transforms, and
    /// Render updates them in place instead of rebuilding them.
    /// </summary>
    public abstract class REVisualBase : DrawingVisual
    {
        // for tracking the next id assigned to a new object
        private static int nextId = 0;

        // counts for debugging/timing
        public static int drawRectCount;
        public static int drawSymbolCount;
        public static int drawTextCount;

        // re-used transforms for drawing an object
        protected TranslateTransform translate;
        protected ScaleTransform scale;

        // Every component of a visual must have a unique ID
        public int ID;

        // Associated re DRAW Object: Each DrawingVisual must have an associated draw object
        protected PaintObj displayObject;

        // OnChange event to handle changes between the visual and draw objects
        public event ChangeEventHandler OnChange;

        // properties

        public PaintObj DisplayObject
        { 
            get
            {
                return displayObject;
            }
        }

        public double XSize
        {
            get
            {
                if (displayObject != null)
                {
                    return displayObject.XSize;
                }
                else
                {
                    // With no paint object, the size falls back to 1.
                    return 1;
                }
            }
        }

        public double YSize
        {
            get
            {
                if (displayObject != null)
                {
                    return displayObject.YSize;
                }
                else
                {
                    return 1;
                }
            }
        }

        // constructor

        public REVisualBase(PaintObj displayObject)
        {
            this.displayObject = displayObject;
            ID = nextId++;
            // This virtual call runs before any derived constructor body, so overrides must use
            // only displayObject, not fields set by the subclass.
            InitializeTransform();
        }

        // methods

        /// <summary>
        /// Creates a transform that handles the translation of this element relative to its parent element.
        /// </summary>
        protected virtual void InitializeTransform()
        {
            // With no paint object, the translation starts at the origin.
            if (displayObject != null)
                translate = new TranslateTransform(displayObject.GetCornerX(DispBoxCorner.TL), displayObject.GetCornerY(DispBoxCorner.TL));
            else translate = new TranslateTransform();
            // Overrides replace this with a group that also scales.
            Transform = translate;
        }

        /// <summary>
        /// This method returns the list of drawing adorners for the calling element.
        /// </summary>
        public virtual IEnumerable<IMathAdorner> GetAdorners()
        {
            // Unlike XSize and YSize, this requires a paint object.
            return displayObject.GetAdorners();
        }

        /// <summary>
        /// Convenience method for rendering an element's background using the corresponding draw object. 
        /// Also renders adorners assuing the calling visual has rendering set up.
        /// </summary>
        protected void RenderBackground(DrawingContext dc)
        {
            Brush bkg = ResourceManager.GetBrush(displayObject.GetColor(ColorLocation.CurrentBackground));
            // The background is drawn at 0,0 because the visual's translation already places it.
            Rect bkgRect = new Rect(0, 0, displayObject.XSize, displayObject.YSize);
            dc.DrawRectangle(bkg, null, bkgRect);
            drawRectCount++;

            // Adorners draw into the same context after the background, so they appear on top of
            // it.
            foreach (IMathAdorner adorner in displayObject.Adorners)
            {
                adorner.Render(dc);
            }
        }

        /// <summary>
        /// This convenience method renders all elements which are children of the calling element.
        /// </summary>
        protected void RenderChildren()
        {
            // Children that are not REVisualBase are left as they are.
            foreach (var child in Children)
            {
                REVisualBase asMath = child as REVisualBase;
                if (asMath != null)
                    asMath.Render();
            }
        }

        /// <summary>
        /// Invokes update on any attached events, and renders the element.
        /// </summary>
        public void Update()
        {
            // Handlers run before the render, so any changes they make show up in this render.
            OnChange?.Invoke();
            Render();
        }

        /// <summary>
        /// Disconnects and removes element from parent.
        /// </summary>
        public virtual void Disconnect()
        {
            // Detaches only from a ContainerVisual parent. Otherwise nothing happens.
            ContainerVisual parent = Parent as ContainerVisual;
            parent?.Children.Remove(this);
        }

        protected abstract void Render();
    }
}
