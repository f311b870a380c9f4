// Stand-in for Xceed.Wpf.Toolkit's DecimalUpDown and MessageBox (Extended WPF Toolkit, not served here).
// The program places a DecimalUpDown in the rendering editor's tool bar and names MessageBox in a using
// alias; nothing more is called on either.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A numeric entry field: the stand-in is a plain text box.</summary>
    public class DecimalUpDown : TextBox
    {
    }

    /// <summary>Named by a using alias only; nothing is called on it.</summary>
    public static class MessageBox
    {
    }
}
