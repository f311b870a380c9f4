using System.Windows;

namespace Zenlavik.WPF
{
	//Defines base class for the items in the explorer tree view
	public abstract class TreeViewItemBase : ViewModelBase
	{
		//Properties
		public abstract string DisplayName { get; }

		//retrieves the path to the tree view icon of a ModuleSet Explorer entry (Module, Library Module, etc..)
		public abstract string ImageSource { get; }
	}

	// Base class for Math Explorer Entries incl. Drag & Drop functionality footprint
	public abstract class TreeViewItemDraggableBase : TreeViewItemBase, IDraggable, IDropTarget
	{
		/// <summary>
		/// Subclasses may set this field directly, which skips the IsSelected change notification.
		/// </summary>
		protected bool isSelected;

		//status of the tooltip associated with a referenced Module. 
		//For normal Modules the tool tip shows the file location of the file
		// For Library Modules the Tooltip shows the library module name and the file location of the module file.
		public abstract string ToolTip { get; }

		//Determines if a module is selected or not
		public virtual bool IsSelected
		{
			get => isSelected;
			set
			{
				isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		public TreeViewItemDraggableBase()
		{
		}

		//Boolean to see if modules are draggable
		public virtual bool CanDrag(Point point)
		{
			// By default items cannot be dragged, carry no drag data and accept no drop.
			// Subclasses override these to opt in.
			return false;
		}

		//returns data stored in a module
		public virtual IDataObject GetData()
		{
			return null;
		}

		//Boolean to see if modules can be accepted to be dragged.
		public virtual bool CanAccept(IDataObject data, RelativeInsertPosition relativeInsertPosition, int insertIndex)
		{
			return false;
		}
	}

	//base class defining edit function used in Module Set explorer math Boxes
	public abstract class EditableTreeViewItemBase : TreeViewItemDraggableBase
	{
		protected string editName;
		protected bool isEditing;

		//sets the edited name of a module once in the edit window/set to empty (non visible)
		public string EditName
		{
			get => editName;
			set
			{
				editName = value;
				OnPropertyChanged(nameof(EditName));
			}
		}

		//Sets to true if a pick list textfield is being edited
		public bool IsEditing
		{
			get => isEditing;
			set
			{
				// This checks the old state. The name is reset to DisplayName only when an edit
				// was in progress, so ending an edit discards the typed text. Starting one keeps
				// whatever EditName held.
				if (isEditing)
					editName = DisplayName;
				isEditing = value;
				// EditName is raised too, because editName may have been changed above without
				// going through its setter. Both visibility properties are derived from isEditing.
				OnPropertyChanged(nameof(EditName));
				OnPropertyChanged(nameof(IsEditing));
				OnPropertyChanged(nameof(EditBoxVisibility));
				OnPropertyChanged(nameof(TextVisibility));
			}
		}

		//if value returned text edit box of pick list is visible
		public Visibility EditBoxVisibility => isEditing ? Visibility.Visible : Visibility.Collapsed;

		//if the value returned is false, the text edit box is invisible
		public Visibility TextVisibility => isEditing ? Visibility.Collapsed : Visibility.Visible;

		//maximum length of an edited name
		public int MaxLength { get { return 60; } }
	}
}
