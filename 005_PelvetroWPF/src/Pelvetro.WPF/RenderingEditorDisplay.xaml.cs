/*
 * A user control that hands its rendering panel to its view model whenever its data context
 * changes.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

namespace Pelvetro.WPF;

/// <summary>
/// Interaction logic for RenderingEditorDisplay.xaml
/// </summary>
public partial class RenderingEditorDisplay : UserControl
{
    private RenderingEditorViewModel data => DataContext as RenderingEditorViewModel;
    

    public RenderingEditorDisplay()
    {
        InitializeComponent();
        // A context that isn't a RenderingEditorViewModel gives null, so Connect is skipped.
        DataContextChanged += (sender, e) => data?.Connect(renderingPanel);
    }
}
