/*
 * Exposes the content's build values as bindable properties and holds no state of its own. Connect
 * binds the progress bar's Value and Visibility to those properties. Update raises PropertyChanged
 * for both so the bindings read them again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Pelvetro.WPF
{
    /// <summary>
    /// View model of the BuildProgressView: the progress bar shows while a build runs.
    /// </summary>
    public class BuildProgressViewModel : ViewModelBase
    {
        private readonly BuildProgressContent content;

        public override ContentBase Content => content;

        public int PercentComplete => content.PercentComplete;

        /// <summary>
        /// Collapsed, not Hidden, so the bar takes no layout space while no build runs.
        /// </summary>
        public Visibility ProgressVisibility => content.InProgress ? Visibility.Visible : Visibility.Collapsed;

        public BuildProgressViewModel(BuildProgressContent content)
        {
            this.content = content;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            base.Connect(frameworkElement);
            if (frameworkElement is BuildProgressView view)
            {
                // Setting Source to this makes the bindings independent of the view's DataContext.
                view.buildProgress.SetBinding(ProgressBar.ValueProperty, new Binding(nameof(PercentComplete)) { Source = this });
                view.buildProgress.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(ProgressVisibility)) { Source = this });
            }
        }

        /// <summary>
        /// Called by BuildProgressContent.Update after it has changed its values.
        /// </summary>
        internal void Update()
        {
            OnPropertyChanged(nameof(PercentComplete));
            OnPropertyChanged(nameof(ProgressVisibility));
        }
    }
}
