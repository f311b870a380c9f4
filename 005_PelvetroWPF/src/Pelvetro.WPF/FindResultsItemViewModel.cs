using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
	/// <summary>
	/// Defines the ViewModel for a node of the find results tree (FindResultsItemContent).
	/// </summary>
	public class FindResultsItemViewModel : ViewModelBase
	{
		private readonly FindResultsItemContent content;
		public override ContentBase Content
		{
			get
			{
				return content;
			}
		}

		public string Name
		{
			get
			{
				return content.Name;
			}
		}

		public int Count
		{
			get
			{
				return content.Count;
			}
		}

		public string ImageSource
		{
			get
			{
				return content.ImageSource;
			}
		}

		public ObservableCollection<FindResultsItemViewModel> Items
		{
			get
			{
				return content.Items;
			}
		}

		public bool? IsSelected
		{
			get
			{
				return content.IsSelected;
			}
			set
			{
				content.IsSelected = value;
			}
		}

		public Brush Background
		{
			get
			{
				return content.Background;
			}
		}

		public Brush BoxBackground
		{
			get
			{
				return content.BoxBackground;
			}
		}

		public Visibility ReplaceVisibility
		{
			get
			{
				return content.Mode == FindReplaceMode.Replace ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public FindResultsItemViewModel(FindResultsItemContent content)
		{
			this.content = content;
		}
	}

	/// <summary>
	/// Defines the ViewModel for a container (module) node of the find results tree.
	/// </summary>
	public class FindResultsContainerViewModel : FindResultsItemViewModel
	{
		public FindResultsContainerViewModel(FindResultsItemContainer content) : base(content)
		{
		}
	}

	/// <summary>
	/// Defines the ViewModel for a found expression of the find results tree: the expression found and, when replacing, its replacement.
	/// </summary>
	public class FindResultsItemExpressionViewModel : FindResultsItemViewModel
	{
		private readonly FindResultsItemExpression expressionContent;

		public ViewModelBase Expression
		{
			get
			{
				if (expressionContent.ExpressionContent == null)
				{
					expressionContent.Build();
				}
				return expressionContent.ExpressionContent.ViewModel;
			}
		}

		public ViewModelBase ReplaceExpression
		{
			get
			{
				if (expressionContent.ExpressionContent == null)
				{
					expressionContent.Build();
				}
				return expressionContent.ReplaceContent?.ViewModel;
			}
		}

		public FindResultsItemExpressionViewModel(FindResultsItemExpression content) : base(content)
		{
			expressionContent = content;
		}
	}
}
