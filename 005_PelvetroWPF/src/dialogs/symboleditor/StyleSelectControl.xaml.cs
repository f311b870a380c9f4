using Sym.Core;
using System.Windows.Controls;
using static Pelvetro.Core.StyleCollection;

namespace Pelvetro.WPF;

public partial class StyleSelectControl : UserControl {
    public StyleSelectControl() => InitializeComponent();
}
