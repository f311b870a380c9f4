/*
 * WPF user control whose layout is defined in XAML and which adds no logic of its own.
 */
using System.Windows.Controls;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for DocumentReferencesView.xaml
    /// </summary>
    public partial class DocumentReferencesView : UserControl
    {
        public DocumentReferencesView()
        {
            // Builds the XAML-declared elements; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
