/*
 * Code-behind for a tree view control whose DataContext is a TreeViewData instance created with
 * the control, so the XAML binds against that data.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
	/// <summary>
	/// Interaction logic for TestTreeViewControl.xaml
	/// </summary>
	public partial class TestTreeViewControl : UserControl
	{
		TreeViewData data = new TreeViewData();

		public TestTreeViewControl()
		{
			InitializeComponent();

			DataContext = data;
		}

		public void BuildTree()
		{
			var tv = new TreeViewItem();
		}

		private void buttonDelete_Click(object sender, RoutedEventArgs e)
		{
			// Both counts are checked first so RemoveAt(0) never throws on an empty list or a root
			// with no children. With the default data it removes Folder 1 from the root.
			if(data.Items.Count > 0 && data.Items[0].Items.Count > 0)
			{
				data.Items[0].Items.RemoveAt(0); 
			}
		}

		private void buttonAdd_Click(object sender, RoutedEventArgs e)
		{
		}

		public void treeView_FocusLoser(object sender, RoutedEventArgs e)
		{
		}

		public void treeViewItem_FocusLoser(object sender, RoutedEventArgs e)
		{
		}
	}
}
