using System.Collections.ObjectModel;
using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The view model of a node in a locations tree: what the tree shows of its content and its child nodes.
    /// </summary>
    public class LocationTreeItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Most properties read straight through to this content, so changes made on the content
        /// need their own OnPropertyChanged.
        /// </summary>
        private readonly LocationTreeItemContent content;
        private bool isEditing;

        public override ContentBase Content => content;

        public string DisplayName => content.DisplayName;
        public string DisplayName2 => content.DisplayName2;
        public string DisplayName3 => content.DisplayName3;
        public Style DisplayNameStyle => content.DisplayNameStyle;
        public Style DisplayNameStyle2 => content.DisplayNameStyle2;
        public Style DisplayNameStyle3 => content.DisplayNameStyle3;
        public string ImageSource => content.ImageSource;
        public string ToolTip => content.ToolTip;
        /// <summary>
        /// A green check when the node is included, a blank image otherwise.
        /// </summary>
        public string IncludedImageSource => content.IsIncluded ? UICommon.GetImageString(ImageType.GreenCheck) : UICommon.GetImageString(ImageType.Blank);
        public ObservableCollection<LocationTreeItemViewModel> Items => content.Items;

        public bool IsExpanded
        {
            get => content.IsExpanded;
            set
            {
                content.IsExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool IsSelected
        {
            get => content.IsSelected;
            set
            {
                content.IsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                // The menu depends on the tree type and the node type, so it is picked again on
                // each selection. Deselecting keeps the last menu.
                if (value)
                    CurrentMenu = content.GetContextMenu();
            }
        }

        public bool IsEditing
        {
            get => isEditing;
            set
            {
                isEditing = value;
                OnPropertyChanged(nameof(IsEditing));
                // Both visibilities are derived from isEditing, so they are announced with it.
                OnPropertyChanged(nameof(EditBoxVisibility));
                OnPropertyChanged(nameof(TextVisibility));
            }
        }

        // the name's in-place edit box shows while the node is renamed, its text otherwise
        public Visibility EditBoxVisibility => isEditing ? Visibility.Visible : Visibility.Collapsed;
        public Visibility TextVisibility => isEditing ? Visibility.Collapsed : Visibility.Visible;

        public LocationTreeItemViewModel(LocationTreeItemContent content)
        {
            this.content = content;
        }
    }

    /// <summary>
    /// The view model of a location (the top node of a locations tree).
    /// </summary>
    public class LibraryLocationsItemViewModel : LocationTreeItemViewModel
    {
        public LibraryLocationsItemViewModel(LibraryLocationsItemContent content) : base(content)
        {
        }
    }
}
