using System;
using System.Linq;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
	/// <summary>
	/// Top node of the find results tree: the document (module or library) that owns the containers found.
	/// </summary>
	public class FindResultsItemDocument : FindResultsItemContent
	{
		private readonly MemberContainer owner;
		public Guid OwnerId { get; }

		public override string Name
		{
			get
			{
				return owner?.Member.ToString();
			}
		}

		public override int Count
		{
			get
			{
				return items.Sum(item => item.Count);
			}
		}

		public override bool RenderingChanged
		{
			get
			{
				return items.FirstOrDefault(item => item.RenderingChanged) != null;
			}
		}

		public FindResultsItemDocument(MemberContainer owner, Guid ownerId, FindReplaceMode mode, ContentBase parentContent) : base(mode, parentContent)
		{
			this.owner = owner;
			OwnerId = ownerId;
			if (owner != null)
			{
				ImageSource = UICommon.GetImageForMember(owner.Member, true);
			}
			ViewModel = new FindResultsDocumentViewModel(this);
		}

		public void Update()
		{
			foreach (FindResultsItemContent item in items)
			{
				if (item is FindResultsItemContainer container)
				{
					container.Update();
				}
			}
			ViewModel.OnPropertyChanged("Name");
			ViewModel.OnPropertyChanged("Count");
			ViewModel.OnPropertyChanged("IsSelected");
		}

		public override void Shutdown()
		{
			items.Shutdown();
			base.Shutdown();
		}
	}

	/// <summary>
	/// A find results node that only shows a message, such as "(Searching...)" or "(None)".
	/// </summary>
	public class FindResultsText : FindResultsItemDocument
	{
		private readonly string text;

		public override string Name
		{
			get
			{
				return text;
			}
		}

		public override bool Removed
		{
			get
			{
				return false;
			}
		}

		public FindResultsText(string text, ContentBase parentContent) : base(null, Guid.Empty, FindReplaceMode.Find, parentContent)
		{
			this.text = text;
		}
	}

	/// <summary>
	/// Defines the ViewModel for a document node of the find results tree.
	/// </summary>
	public class FindResultsDocumentViewModel : FindResultsItemViewModel
	{
		public FindResultsDocumentViewModel(FindResultsItemDocument content) : base(content)
		{
		}
	}
}
