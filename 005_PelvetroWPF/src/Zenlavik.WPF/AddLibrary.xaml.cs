/*
 * Code-behind for the add-library dialog window; it only loads the layout defined in XAML.
 */
using System.Windows;

namespace Zenlavik.WPF {

    public partial class AddLibrary : Window {

        public AddLibrary() {
            InitializeComponent();
        }

    }

}
