/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout, with no state or
 * handlers of its own.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for CommandTestingView.xaml
    /// </summary>
    public partial class CommandTestingView : UserControl
    {
        

        public CommandTestingView()
        {
            // Loads the XAML markup and wires its named elements to this instance.
            InitializeComponent();
            
        }
    }
}
