/*
 * Draws nothing itself: rendering only moves and scales the visual to the container's absolute
 * position and clears the change flag.
 */
using Pelvetro.Engine;
using System.Windows;

namespace Pelvetro.VisualDisplay
{
    public class ExpressionContainerVisual : ViewModelVisual
    {
        public override bool HasChanged { get; set; } = true;

        public ExpressionContainerVisual(ExpressionContainer container) : base(container)
        {
        }

        protected override void Render()
        {
            if(displayObject != null)
            {
                UpdatePosition();
                HasChanged = false;
            }
        }
        public override void Clear()
        {
        }
    }
}
