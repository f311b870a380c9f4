/*
 * A WPF user control that, on each data context change, calls Disconnect on the old context and
 * Connect on the new one whenever that context is a ViewModelBase.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    public partial class RenderingEditorTreeView : UserControl
    {
        public RenderingEditorTreeView()
        {
            InitializeComponent();
            // A null context or one that isn't a ViewModelBase is skipped on that side, so no call
            // is made for it.
            DataContextChanged += RenderingEditorTreeView_DataContextChanged;
        }

        // the tree's view model (RenderingEditorViewModel.EditorTree) follows its selection and clicks
        private void RenderingEditorTreeView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as ViewModelBase)?.Disconnect(this);
            (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
