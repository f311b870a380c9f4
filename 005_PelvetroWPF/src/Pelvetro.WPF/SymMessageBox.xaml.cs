/*
 * Code-behind for a dialog window that, once its content first renders, sends a
 * NotifyShowDialogCommand carrying its name to its view model's data provider, and closes with a
 * true result when Button1 is clicked.
 */
using System;
using System.Windows;
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for SymMessageBox.xaml
    /// </summary>
    public partial class SymMessageBox
    {

        public SymMessageBox()
        {
            InitializeComponent();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            var vm = DataContext as ViewModelBase;
            var notifyCommand = new NotifyShowDialogCommand("SymMessageBox");
            vm.Content.DataProvider.ProcessCommand(notifyCommand);
        }

        private void Button1Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes it.
            DialogResult = true;
        }
    }
}
