using Pelvetro.Engine;
using System.Collections.ObjectModel;
using System.Windows;

namespace Pelvetro.WPF
{
	/// <summary>
	/// An item of the test tree view: a named node with an icon, child items, the kind of context menu it shows,
	/// and the data it gives when dragged.
	/// </summary>
	public abstract class TreeViewItemBaseOld : MathNotifyBase
	{
		/// <summary>
		/// Set directly by the constructor, so the initial name raises no change notification.
		/// </summary>
		protected string displayName;
		private string imageSource;

		public string DisplayName
		{
			get => displayName;
			set
			{
				displayName = value;
				OnPropertyChanged(nameof(DisplayName));
			}
		}

		public string ImageSource
		{
			get => imageSource;
			set
			{
				imageSource = value;
				OnPropertyChanged(nameof(ImageSource));
			}
		}

		/// <summary>
		/// Child nodes. The collection instance never changes, so bindings to it stay valid while
		/// items are added or removed.
		/// </summary>
		public ObservableCollection<TreeViewItemBaseOld> Items { get; } = new ObservableCollection<TreeViewItemBaseOld>();

		/// <summary>
		/// Root unless a subclass overrides it.
		/// </summary>
		public virtual MemberType ContextMenuType => MemberType.Root;

		protected TreeViewItemBaseOld(string displayName)
		{
			this.displayName = displayName;
		}

		/// <summary>
		/// Each node builds the payload it offers when a drag starts.
		/// </summary>
		public abstract IDataObject GetData();
	}
}
