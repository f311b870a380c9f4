/*
 * Exposes StartWindowContent's lists and resume item to the start window's bindings, reading each
 * property from the content on every get. The getting-started column follows a shared UICommon
 * flag: setting ShowGettingStarted writes the flag and raises change notifications for the width
 * and visibility derived from it. Connect and Disconnect reach the base only for a StartWindow and
 * do nothing for other elements.
 */
#region Using Directives

using System.Collections.ObjectModel;
using System.Windows;

#endregion

namespace Pelvetro.WPF
{
    /// <summary>
    /// StartPageModel class
    /// This the main content of a window that serves as the StartPage for the windows.
    /// </summary>
    public class StartWindowViewModel : KeyViewModelBase
    {
        #region Private Data Members

        /// <summary>
        /// Because every list property reads through this reference, lists rebuilt in the content
        /// appear here once the content raises the matching property name.
        /// </summary>
        private readonly StartWindowContent content;

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns null, so this view model names no control to receive keyboard focus.
        /// </summary>
        public override FrameworkElement KeyboardFocusedControl => null;

        /// <summary>
        /// A width of 1 star lets the column share the remaining space, and 0 pixels hides it
        /// entirely.
        /// </summary>
        public GridLength FirstColumnWidth => ShowGettingStarted ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Pixel);
        public Visibility FirstColumnVisibility => ShowGettingStarted ? Visibility.Visible : Visibility.Collapsed;
        public Visibility CurrentItemVisibility => content.ResumeItem is null ? Visibility.Collapsed : Visibility.Visible;

        public bool ShowGettingStarted
        {
            get => UICommon.ShowGettingStarted;
            // Only the two derived properties are notified here, not ShowGettingStarted itself.
            set
            {
                UICommon.ShowGettingStarted = value;
                OnPropertyChanged("FirstColumnWidth");
                OnPropertyChanged("FirstColumnVisibility");
            }
        }

        public StrtRecentFileItemViewModel ResumeItem => content.ResumeItem;
        public ObservableCollection<StrtRecentFileItemViewModel> RecentItems => content.RecentItems;
        public ObservableCollection<StrtRecentFileItemViewModel> ExampleItems => content.ExampleItems;
        public ObservableCollection<StrtLocationItemViewModel> OnlineLocations => content.OnlineLocations;
        public ObservableCollection<StrtLocationItemViewModel> LocalLocations => content.LocalLocations;

        public override ContentBase Content => content;

        #endregion

        #region Constructors

        public StartWindowViewModel(StartWindowContent content)
        {
            this.content = content;
        }

        #endregion

        #region Public Mathod Overrides

        /// <summary>
        /// Any element other than a StartWindow is ignored, so no base connection is made for it.
        /// </summary>
        public override void Connect(FrameworkElement frameworkElement)
        {
            // for this view model we are typically connecting to a StartWindow
            if (frameworkElement is StartWindow)
            {
                base.Connect(frameworkElement);
            }
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            if (frameworkElement is StartWindow)
            {
                base.Disconnect(frameworkElement);
            }
        }

        #endregion
    }
}
