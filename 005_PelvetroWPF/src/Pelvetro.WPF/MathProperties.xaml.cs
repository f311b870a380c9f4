/*
 * Code-behind for a view that passes itself to any MathPropertiesViewModel set as its data
 * context.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for MathProperties.xaml
    /// </summary>
    public partial class MathProperties
    {
        public MathProperties()
        {
            InitializeComponent(); 
            // Runs on each data context change; values that are null or not a
            // MathPropertiesViewModel are skipped.
            DataContextChanged += (sender, e) => (e.NewValue as MathPropertiesViewModel)?.Connect(this);
        }
    }
}
