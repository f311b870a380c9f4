/*
 * Base for view models that expose a set of visuals, announce changes to them through an event,
 * and take their display rectangle from their content.
 */
namespace Zenlavik.WPF
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using Zenlavik.VisualDisplay;

    public abstract class VisualViewModel : ViewModelBase, IVisual
    {
        #region Abstract -For Rollup

        public abstract IEnumerable<ViewModelVisual> Visuals { get; }

        public event VisualChangedAction OnVisualsChanged;

        public void VisualsChanged()
        {
            // Passes itself as the sender and does nothing when no handler is attached.
            this.OnVisualsChanged?.Invoke(this);
        }

        public Rect GetDispRect()
        {
            return this.Content.GetDispRect();
        }
        #endregion // Abstract - For Rollup section
    }
}
