using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for RenderingEditor.xaml
    /// </summary>
    public partial class RenderingEditor : Window
    {
        public RenderingEditor()
        {
            InitializeComponent();
            // the canvas stands in the display's own name scope; the drag source and drop handlers look it up from the window
            RegisterName(RenderingEditorDragSource.RenderingCanvasName, renderingEditorDisplay1.renderingCanvas);
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window as well as giving ShowDialog its result.
            DialogResult = true;
        }
        
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            var rec = (RenderingEditorContent)((RenderingEditorViewModel)this.DataContext).Content;
            // Unchanged renderings close at once. After changes, answering No returns without
            // setting DialogResult, so the dialog stays open.
            if ( rec.Changed)
            {
                var result = MessageBox.Show("This rendering has been changed - are you sure you want to Cancel the changes?", "Cancel changes", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                    DialogResult = false;
                return;
            }
            DialogResult = false;
        }
    }
}
