using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// Main workhorse adorner for rendering visual elements
    /// </summary>
    public class MathAdornerElement : Adorner
    {
        /// <summary>
        /// Link to abstract math specific adorner
        /// </summary>
        public IMathAdorner MathAdorner { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="element">the UI element that we are adorning</param>
        /// <param name="mathAdorner">the math adorner object</param>
        public MathAdornerElement(UIElement element, IMathAdorner mathAdorner)
            : base(element)
        {
            // The adorner is not checked for null here, so a null value only fails later, when
            // OnRender runs.
            MathAdorner = mathAdorner;
        }

        /// <summary>
        /// Required to render adornments from Render(DrawingContext drawingContext)
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // WPF calls OnRender whenever this element is redrawn; the drawing itself is done by
            // the math adorner.
            MathAdorner.Render(drawingContext);
        }
    }
}
