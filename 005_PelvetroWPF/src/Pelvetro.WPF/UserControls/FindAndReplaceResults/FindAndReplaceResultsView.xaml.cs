using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Pelvetro.WPF.Infrastructure;
using Pelvetro.Engine.API;
using Sym.Controller;
using Server.API;
using Pelvetro.WPF.ViewModel;
using Pelvetro.WPF.AvalonEditor;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for FindAndReplaceResultsView.xaml
    /// </summary>
    public partial class FindAndReplaceResultsView : UserControl
    {
        public FindAndReplaceResultsView()
        {
            InitializeComponent();
        }
    }
}
