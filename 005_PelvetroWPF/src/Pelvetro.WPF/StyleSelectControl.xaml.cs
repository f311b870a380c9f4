/*
 * Hosts the control's XAML-defined content and sets up no other state.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF;

public partial class StyleSelectControl : UserControl {
    public StyleSelectControl() => InitializeComponent();
}
