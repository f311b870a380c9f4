using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for MathDocument.xaml: the view of a document module, its expressions drawn on one
    /// canvas in a scroll viewer, with the text toolbar above and the properties panel beside it.
    /// </summary>
    public partial class MathDocument : UserControlProperties
    {
        private readonly DocumentModuleViewModel data;

        public MathDocument(DocumentModuleViewModel data)
        {
            this.data = data;
            DataContext = data;

            InitializeComponent();

            primaryGrid = mainGrid;
            // The zoom is a layout transform, so the scroll viewer sees the zoomed size.
            listCanvas.LayoutTransform = data.Zoom;
            data.Connect(this);
            data.Connect(listCanvas);
            // a tab that is switched away unloads the view: its handlers are taken off, and put back when it shows again
            Loaded += (sender, e) =>
            {
                // The first Loaded comes after the constructor's Connect. A view model that still
                // has a View is left alone, so its handlers are not added twice.
                if (data.View != null)
                    return;
                data.Connect(this);
                data.Connect(listCanvas);
            };
            Unloaded += (sender, e) =>
            {
                // Handlers are taken off in the reverse order of Connect, and the drag source is
                // shut down too.
                data.Disconnect(listCanvas);
                data.Disconnect(this);
                data.DragSource?.Shutdown();
            };
        }

        private void MathDocScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            data.ScrollOffsetHorizontal = mathDocScrollViewer.HorizontalOffset;
            data.ScrollOffsetVertical = mathDocScrollViewer.VerticalOffset;
        }
    }
}
