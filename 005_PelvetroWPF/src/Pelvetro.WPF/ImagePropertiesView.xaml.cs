using System.Windows.Controls;

namespace Pelvetro.WPF
{
	/// <summary>
	/// Interaction logic for ImagePropertiesView.xaml
	/// </summary>
	public partial class ImagePropertiesView : UserControl
	{
		public ImagePropertiesView()
		{
			// Loads the XAML layout; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
