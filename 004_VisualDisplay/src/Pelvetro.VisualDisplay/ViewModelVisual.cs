/*
 * Base for visuals that redraw on demand. Update calls Render, HasChanged marks pending work, and
 * UpdatePosition places the visual at the display object's absolute position and uniform scale.
 */
namespace Pelvetro.VisualDisplay
{
    public abstract class ViewModelVisual : SymVisualBase
    {
        public static int backgroundCount;

        public abstract bool HasChanged { get; set; } 
        protected ViewModelVisual(VisualPaintObj displayObject) : base(displayObject) 
        {
        }

        public override void UpdateDisplayObject(VisualPaintObj displayObject)
        {
            // Clear runs before the swap so a subclass can drop state tied to the old display
            // object.
            Clear();
            base.UpdateDisplayObject(displayObject);
        }
        public void Update()
        {
            Render();
        }
        public abstract void Clear();
        public virtual void UpdatePosition()
        {
            if (displayObject != null)
            {
                translate.X = displayObject.AbsX;
                translate.Y = displayObject.AbsY;
                scale.ScaleX = displayObject.Scale;
                scale.ScaleY = displayObject.Scale;
            }
        }
    }
} 
