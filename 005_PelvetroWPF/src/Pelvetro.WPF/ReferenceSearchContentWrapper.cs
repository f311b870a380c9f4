/*
 * Binds the reference search panel to a ReferenceSearchContent. Nearly every property reads or
 * writes straight through to that content, so the content holds the search strings, the tab and
 * page state and the result lists, and the view model keeps none of them. The static commands
 * re-expose commands owned by ReferenceSearchContent and DocumentReferences, so XAML can reach
 * them through this view model. Connect stores the ReferenceSearch view and attaches mouse
 * handlers only to that view type, while UpdateDisplay has an event handler signature and asks the
 * content to refresh itself.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Pelvetro.WPF
{
    /// <summary> 
    /// The Reference Search View Model. 
    /// </summary> 
    internal class ReferenceSearchViewModel : KeyViewModelBase
    {
        private readonly ReferenceSearchContent referenceSearchContent;
        /// <summary>
        /// Set by Connect when a ReferenceSearch view arrives; it is null before then, so
        /// KeyboardFocusedControl is null too.
        /// </summary>
        private ReferenceSearch view;

        public override ContentBase Content
        {
            get { return referenceSearchContent; }
        }

        /// <summary>
        /// The currently focused control.
        /// </summary>
        public override FrameworkElement KeyboardFocusedControl
        {
            get { return view?.referencesScrollViewer; }
        }

        /// <summary> 
        /// The list of Reference Search items. 
        /// </summary> 
        public ObservableCollection<ReferenceSearchExpressionViewModel> ReferenceItems
        {
            get { return referenceSearchContent.ReferenceItems; }
        }

        /// <summary>
        /// The list of Citation Search items. 
        /// </summary> 
        public ObservableCollection<ReferenceSearchExpressionViewModel> CitationItems
        {
            get { return referenceSearchContent.CitationItems; }
        }

        /// <summary> 
        /// The full-text result search items.
        /// </summary> 
        public ObservableCollection<ReferenceSearchExpressionViewModel> FullTextItems
        {
            get { return referenceSearchContent.FullTextItems; }
        }

        /// <summary> 
        /// The list of document based Search items. 
        /// </summary> 
        public ObservableCollection<ReferenceSearchExpressionViewModel> DocumentReferenceItems
        {
            // Comes from the content's DocReferences object, unlike the three lists above, which
            // are held directly on the content.
            get { return referenceSearchContent.DocReferences.Items; }
        }

        /// <summary> 
        /// The filter types. 
        /// </summary> 
        public ObservableCollection<string> FilterTypes { get; }

        /// <summary> 
        /// The selected filter type. 
        /// </summary> 
        public string SelectedFilterType { get; set; }

        /// <summary> 
        /// The full text search string. 
        /// </summary> 
        public string FullTextSearchString
        { 
            get { return referenceSearchContent.FullTextSearchString; }
            set { referenceSearchContent.FullTextSearchString = value; }
        }

        /// <summary> 
        /// The reference search string. 
        /// </summary> 
        public string ReferenceSearchString
        { 
            get{ return referenceSearchContent.ReferenceSearchString; }
            set { referenceSearchContent.ReferenceSearchString = value; }
        }

        /// <summary>
        /// Forwards to the content; nothing here checks the index against a range.
        /// </summary>
        public int SelectedSearchIndex
        {
            get { return referenceSearchContent.SelectedSearchIndex; }
            set { referenceSearchContent.SelectedSearchIndex = value; }
        }

        public ReferenceSearchExpressionViewModel ReferenceExpression
        {
            get => referenceSearchContent.ReferenceExpression;
        }

        public int SearchTab
        {
            get { return referenceSearchContent.SearchTab; }
            set { referenceSearchContent.SearchTab = value; }
        }

        public int RefCitTab
        {
            get { return referenceSearchContent.RefCitTab; }
            set { referenceSearchContent.RefCitTab = value; }
        }

        /// <summary>
        /// Read-only here; this view model offers no way to set the page.
        /// </summary>
        public int CurrentPage
        {
            get { return referenceSearchContent.CurrentPage; }
        }

        public int TotalPages
        {
            get { return referenceSearchContent.TotalPages; }
        }

        /// <summary>
        /// Each command property is static and returns the instance held by the owning class, so
        /// bindings to either name match the same command.
        /// </summary>
        public static RoutedUICommand CopyCommand
        {
            get { return ReferenceSearchContent.CopyCommand; }
        }

        public static RoutedUICommand FirstCommand
        {
            get { return ReferenceSearchContent.FirstCommand; }
        }

        public static RoutedUICommand PreviousCommand
        {
            get { return ReferenceSearchContent.PreviousCommand; }
        }

        public static RoutedUICommand NextCommand
        {
            get { return ReferenceSearchContent.NextCommand; }
        }

        public static RoutedUICommand LastCommand
        {
            get { return ReferenceSearchContent.LastCommand; }
        }

        public static RoutedUICommand ReferenceSearchCommand
        {
            get { return ReferenceSearchContent.ReferenceSearchCommand; }
        }

        public static RoutedUICommand FullTextSearchCommand
        {
            get { return ReferenceSearchContent.FullTextSearchCommand; }
        }

        public static RoutedUICommand ClearHighlightsCommand
        {
            get { return ReferenceSearchContent.ClearHighlightsCommand; }
        }

        public static RoutedUICommand ClearDOITextBoxCommand
        {
            get { return ReferenceSearchContent.ClearDOITextBoxCommand; }
        }

        public static RoutedUICommand ClearFullTextBoxCommand
        {
            get { return ReferenceSearchContent.ClearFullTextBoxCommand; }
        }
        public static RoutedUICommand AddSelectedCommand
        {
            get { return ReferenceSearchContent.AddSelectedCommand; }
        }

        public static RoutedUICommand DeleteSelectedCommand
        {
            get { return ReferenceSearchContent.DeleteSelectedCommand; }
        }

        /// <summary>
        /// Unlike the other commands, this one comes from DocumentReferences rather than
        /// ReferenceSearchContent.
        /// </summary>
        public static RoutedUICommand AddFilterCommand
        {
            get { return DocumentReferences.AddFilterCommand; }
        }

        /// <summary> 
        /// Reference Search View Model constructor. 
        /// </summary> 
        /// <param name="content">The Reference Search content.</param> 
        public ReferenceSearchViewModel(ReferenceSearchContent content)
        {
            referenceSearchContent = content;
            referenceSearchContent.ViewModel = this;
            // The filter list and the selected filter are read once here; setting
            // SelectedFilterType later changes only this view model's copy, not DocReferences.
            FilterTypes = referenceSearchContent.DocReferences.FilterTypes;
            SelectedFilterType = referenceSearchContent.DocReferences.SelectedFilterType;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // The base connect runs for any element; only a ReferenceSearch view is stored and
            // gets the mouse handlers.
            base.Connect(frameworkElement);
            if (frameworkElement is ReferenceSearch referenceSearch)
            {
                view = referenceSearch;
                referenceSearch.MouseLeftButtonDown += MouseLeftButtonDown;
                referenceSearch.MouseLeftButtonUp += MouseLeftButtonUp;
            }
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            // Mirrors Connect: handlers come off only when the element is a ReferenceSearch view.
            base.Disconnect(frameworkElement);
            if (frameworkElement is ReferenceSearch referenceSearch)
            {
                referenceSearch.MouseLeftButtonDown -= MouseLeftButtonDown;
                referenceSearch.MouseLeftButtonUp -= MouseLeftButtonUp;
            }
        }

        /// <summary>
        /// The (sender, EventArgs) shape lets this be subscribed directly to an event; both
        /// arguments are ignored, and a null content is skipped.
        /// </summary>
        public void UpdateDisplay(object sender, System.EventArgs e)
        {
            referenceSearchContent?.Update();
        }
    }
}
