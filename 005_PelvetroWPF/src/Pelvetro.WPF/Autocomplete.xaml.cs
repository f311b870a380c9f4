/*
 * Code-behind for a WPF control that hands its new view model five settings panels, then itself,
 * whenever the data context changes.
 */
using System.Windows.Controls;
using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for Autocomplete.xaml
    /// </summary>
    public partial class Autocomplete : UserControl
    {
        public Autocomplete()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) =>
            {
                // A data context that isn't a ViewModelBase connects nothing.
                foreach (StackPanel settingsPanel in new[] { All, Valid, Objects, Functions, Both })
                    (e.NewValue as ViewModelBase)?.Connect(settingsPanel);
                (e.NewValue as ViewModelBase)?.Connect(this);
            };
        }


    }
}
