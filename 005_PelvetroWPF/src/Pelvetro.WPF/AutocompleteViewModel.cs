/*
 * View model for the autocomplete popup and its settings pane; it forwards almost all state to
 * AutocompleteContent, which keeps a back-reference to it. Show with a list opens the content and
 * displays the popup only when that list finished building. Show without arguments opens the
 * content, applies a single choice directly and shows the popup for two or more. Close shows the
 * next pending list while any remain. Settings changes, from the bound Show properties or from
 * double-clicks in the settings pane, update the settings, rebuild the list and refresh the
 * display.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvetro.Engine ;

namespace Pelvetro.WPF
{
    public class AutocompleteViewModel : KeyViewModelBase
    {
        private readonly AutocompleteContent autocompleteContent;

        /// <summary>
        /// Focus goes to the items control of the held view, or null when no view is held.
        /// </summary>
        public override FrameworkElement KeyboardFocusedControl
        {
            get { return autocompleteView  == null ? null : autocompleteView.autocompleteItemsControl ; }
        }

        public override ContentBase Content
        {
            get { return autocompleteContent; }
        }

        public Rect PlacementRect
        {
            get { return autocompleteContent.PlacementRect; }
        }

        public Visibility SettingsPaneVisibility
        {
            get { return autocompleteContent.ShowSettingsPaneVisible ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string SettingsPaneButtonText
        {
            // The text follows pane visibility: ">> Settings" while the pane is shown, "<<
            // Settings" while it is hidden.
            get { return autocompleteContent.ShowSettingsPaneVisible ? ">> Settings" : "<< Settings" ; }
        }

        public UIElement PlacementTarget
        {
            get { return autocompleteContent.PlacementTarget; }
        }

        /// <summary>
        /// Returns the content's live collection; UpdateProperties raises a change notification for
        /// it so that a replaced collection is picked up.
        /// </summary>
        public ObservableCollection<AutocompleteItemViewModel> NameList
        {
            // dynamic property
            get { return autocompleteContent.NameList; }
        }

        public int SelectedIndex
        {
            get { return autocompleteContent.SelectedIndex; }
        }

        public string SelectedName
        {
            get { return autocompleteContent.SelectedName; }
        }

        public bool HasPending
        {
            get { return autocompleteContent.HasPending; }
        }


        /// <summary>
        /// The button names the mode it would switch to, for example "Show all" while only valid
        /// items are shown.
        /// </summary>
        public string AllButtonText
        {
            get
            {
                return autocompleteContent.Settings.DisplayAll == false ?
                    "Show all" : "Show valid";
            }

        }

        /// <summary>
        /// The setter ignores value, so any assignment selects Functions, then rebuilds the list
        /// and refreshes the shown properties; ShowObjects and ShowBoth work the same way.
        /// </summary>
        public bool ShowFunctions
        {
            get { return autocompleteContent.Settings.Include == AutocompleteInclude.Functions; }
            set
            {
                autocompleteContent.Settings.Include = AutocompleteInclude.Functions;
                autocompleteContent.UpdateOnSettingsChange() ;

                autocompleteContent.UpdateShowProperties();
            }
        }
        
        public bool ShowObjects
        {
            get { return autocompleteContent.Settings.Include == AutocompleteInclude.Objects; }
            set
            {
                autocompleteContent.Settings.Include = AutocompleteInclude.Objects;
                autocompleteContent.UpdateOnSettingsChange();

                autocompleteContent.UpdateShowProperties();
            }
        }

        public bool ShowBoth
        {
            get { return autocompleteContent.Settings.Include == AutocompleteInclude.Both; }
            set
            {
                autocompleteContent.Settings.Include = AutocompleteInclude.Both;
                autocompleteContent.UpdateOnSettingsChange();

                autocompleteContent.UpdateShowProperties();
            }
        }

        /// <summary>
        /// Green check when this option is active, blank otherwise; the other image properties
        /// follow the same pattern for their own option.
        /// </summary>
        public string ImageSourceAll
        {
            get { return autocompleteContent.Settings.DisplayAll == true ? UICommon.GetImageString(ImageType.GreenCheck) : UICommon.GetImageString(ImageType.Blank); }
        }

        public string ImageSourceValid
        {
            get { return autocompleteContent.Settings.DisplayAll == false ? UICommon.GetImageString(ImageType.GreenCheck) : UICommon.GetImageString(ImageType.Blank); }
        }

        public string ImageSourceObjects
        {
            get { return autocompleteContent.Settings.Include == AutocompleteInclude.Objects ? UICommon.GetImageString(ImageType.GreenCheck) : UICommon.GetImageString(ImageType.Blank); }
        }

        public string ImageSourceFunctions
        {
            get { return autocompleteContent.Settings.Include == AutocompleteInclude.Functions ? UICommon.GetImageString(ImageType.GreenCheck) : UICommon.GetImageString(ImageType.Blank); }
        }

        public string ImageSourceBoth
        {
            get { return autocompleteContent.Settings.Include == AutocompleteInclude.Both ? UICommon.GetImageString(ImageType.GreenCheck) : UICommon.GetImageString(ImageType.Blank); }
        }

      

        public Visibility AllButtonVisibility
        {
            get { return autocompleteContent.AllButtonVisibile ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility BottomBarVisibility
        {
            get { return autocompleteContent.BottomBarVisibile ? Visibility.Visible : Visibility.Collapsed; }
        }


        public bool IsOpen
        {
            // Reflects the content's open state; assignments from a binding have no effect.
            get { return autocompleteContent.IsOpen; }
            set
            {
            }
        }

        /// <summary>
        /// Set to true by each Show overload, and set to false only by Close when nothing is
        /// pending.
        /// </summary>
        public bool IsActive { get; private set; }

        #region Constructor

        public AutocompleteViewModel(AutocompleteContent content)
        {
            // The content gets a reference back to this view model.
            autocompleteContent = content;
            autocompleteContent.ViewModel = this;
        }

        #endregion

        #region Connect

        /// <summary>
        /// A StackPanel is treated as the settings pane and receives the double-click handlers. An
        /// Autocomplete view gets the base class's mouse handlers on its items control and passes
        /// its scroll viewer to the content.
        /// </summary>
        public override void Connect(FrameworkElement frameworkElement)
        {
            base.Connect(frameworkElement);
            StackPanel settingsView = frameworkElement as StackPanel;
            // if we are connected to Autocompletesettings, connect to the controls that display and manipulate settings
            if (settingsView != null)
            {
                settingsView.MouseLeftButtonDown += AutocompleteView_MouseLeftButtonDown;
                settingsView.MouseLeftButtonUp += AutocompleteView_MouseLeftButtonUp;
            }
            else
            {
                Autocomplete autocompleteView = frameworkElement as Autocomplete;
                if (autocompleteView != null)
                {
                    autocompleteView.autocompleteItemsControl.MouseLeftButtonDown += MouseLeftButtonDown;
                    autocompleteView.autocompleteItemsControl.MouseLeftButtonUp += MouseLeftButtonUp;
                    autocompleteContent.Scroller = autocompleteView.autocompleteScrollViewer;
                }
            }
        }

        /// <summary>
        /// Mirrors Connect: removes the same handlers and clears the scroller that Connect set.
        /// </summary>
        public override void Disconnect(FrameworkElement frameworkElement)
        {
            base.Disconnect(frameworkElement);
            StackPanel settingsView = frameworkElement as StackPanel;
            // if we are connected to Autocompletesettings, disconnect to the controls that display and manipulate settings
            if (settingsView != null)
            {
                settingsView.MouseLeftButtonDown -= AutocompleteView_MouseLeftButtonDown;
                settingsView.MouseLeftButtonUp -= AutocompleteView_MouseLeftButtonUp;
            }
            else
            {
                Autocomplete autocompleteView = frameworkElement as Autocomplete;
                if (autocompleteView != null)
                {
                    autocompleteView.autocompleteItemsControl.MouseLeftButtonDown -= MouseLeftButtonDown;
                    autocompleteView.autocompleteItemsControl.MouseLeftButtonUp -= MouseLeftButtonUp;
                    autocompleteContent.Scroller = null ;
                    autocompleteView = null;
                }
            }
        }

        /// <summary>
        /// A setting changes only on the button-up that follows a double-click press. The element's
        /// Name chooses the setting, and an unrecognised name still triggers a rebuild. The event
        /// is marked handled unless something else already handled it.
        /// </summary>
        private void AutocompleteView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.Handled == false)
            {
                if (doubleClick)
                {
                    FrameworkElement fe = sender as FrameworkElement;
                    if (fe != null)
                    {
                        switch (fe.Name)
                        {
                            case "All":
                                autocompleteContent.Settings.DisplayAll = true;
                                break;
                            case "Valid":
                                autocompleteContent.Settings.DisplayAll = false;
                                break;
                            case "Objects":
                                autocompleteContent.Settings.Include = AutocompleteInclude.Objects;
                                break;
                            case "Functions":
                                autocompleteContent.Settings.Include = AutocompleteInclude.Functions ;
                                break;
                            case "Both":
                                autocompleteContent.Settings.Include = AutocompleteInclude.Both;
                                break;
                        }
                        autocompleteContent.UpdateOnSettingsChange() ;
                        autocompleteContent.UpdateShowProperties();

                    }
                    doubleClick = false;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// A ClickCount of 2 arms doubleClick for the next button-up; the press itself is always
        /// marked handled.
        /// </summary>
        private void AutocompleteView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContentClickInfo info = new ContentClickInfo(Content, e, Content.MouseElement(), ClickDirection.Down);
            if (info.ClickCount == 2)
            {
                doubleClick = true;
            }
            e.Handled = true;
        }

        bool doubleClick;
        private readonly Autocomplete autocompleteView;

        #endregion

        /// <summary>
        /// Opening and showing are timed separately. If the list is not Complete, the content is
        /// opened but the popup is neither shown nor focused.
        /// </summary>
        internal void Show(AutocompleteListBase autocompleteList, ILocator locator)
        {
            NamedTimer openTimer = SymTimer.Start("AutocompleteOpen");
            IsActive = true;
            autocompleteContent.Open(autocompleteList, locator);
            openTimer.Stop();

            NamedTimer showTimer = SymTimer.Start("AutocompleteOpen2");
            if (autocompleteList.Status == AutocompleteStatus.Complete)
            {
                UpdateProperties();
                autocompleteContent.Show();
                UICommon.SetFocus(this);
            }
            showTimer.Stop();
        }

        /// <summary>
        /// Raises change notifications for the values that opening or updating the content may
        /// change.
        /// </summary>
        private void UpdateProperties()
        {
            OnPropertyChanged("PlacementRect");
            OnPropertyChanged("PlacementTarget");
            OnPropertyChanged("NameList");
            OnPropertyChanged("BottomBarVisibility");
            OnPropertyChanged("IsOpen");
        }

        internal void AddPending(AutocompleteListBase autocompleteList, ILocator locator)
        {
            autocompleteContent.AddPending(autocompleteList, locator);
        }

        /// <summary>
        /// With exactly one item the choice is applied without showing the popup. With none,
        /// nothing is shown, but IsActive stays true.
        /// </summary>
        internal void Show() 
        {
            IsActive = true ;
            autocompleteContent.Open();

            if (autocompleteContent.NameList.Count == 1)
            {
                autocompleteContent.ApplySingleResult() ;
            }
            else if (autocompleteContent.NameList.Count > 1)
            {
                UpdateProperties();
                autocompleteContent.Show();
                UICommon.SetFocus(this);
            }
        }

        /// <summary>
        /// While HasPending is true, Close reopens with pending content instead of closing; the
        /// popup closes only when nothing is pending.
        /// </summary>
        public void Close()
        {
            if (HasPending)
            {
                Show() ;
            }
            else
            {
                IsActive = false;
                autocompleteContent.ClosePopup();
            }
        }

        /// <summary>
        /// Refreshes the content first, then raises notifications so that bindings read the updated
        /// values.
        /// </summary>
        internal void Update()
        {
            autocompleteContent.Update() ;
            UpdateProperties();
        }
    }
}
