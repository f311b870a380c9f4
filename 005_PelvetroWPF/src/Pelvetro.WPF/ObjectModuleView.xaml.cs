/*
 * Hosts a module view model in a WPF control: the constructor applies the model's zoom to the
 * scrolled grid and registers the control with the model, and each scroll change copies the
 * viewer's offsets back into the model.
 */
using Pelvetro.Engine;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ObjectModuleView.xaml
    /// </summary>
    public partial class ObjectModuleView : UserControlProperties
    {
		private readonly ModuleViewModelBase     data;

        public ObjectModuleView([NotNull] ModuleViewModelBase data)
        {
            this.data   = data;
            DataContext = data;

            // Must run before the next lines, which use the elements it creates from the XAML.
            InitializeComponent();

            primaryGrid                    = mainGrid;
            ScrolledGrid.LayoutTransform   = data.Zoom;
            data.Connect(this);
        }

        #pragma warning disable IDE1006 // Naming Styles
		private void ObjectModuleScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Both offsets are written on every scroll change, whichever axis moved.
            data.ScrollOffsetHorizontal = objectModuleScrollViewer.HorizontalOffset;
            data.ScrollOffsetVertical   = objectModuleScrollViewer.VerticalOffset;
        }
        #pragma warning restore IDE1006 // Naming Styles
    }
}
