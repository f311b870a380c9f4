/*
 * Code-behind that builds the XAML-defined command testing control when constructed.
 */
using System.Windows.Controls;

namespace Zenlavik.WPF
{
   public partial class CommandTestingView : UserControl
   {
      public CommandTestingView()
      {
         InitializeComponent();
      }
   }
}
