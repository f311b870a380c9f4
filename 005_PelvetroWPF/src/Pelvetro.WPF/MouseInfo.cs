using System.Windows;
using System.Windows.Input;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Where the mouse is as it moves, in the scrolled coordinates of the element it moves over.
    /// </summary>
    public class MouseInfo
    {
        public Point ScrolledPosition { get; private set; }

        /// <summary>
        /// The position is read once, at construction; it does not follow later mouse moves.
        /// </summary>
        public MouseInfo(MouseEventArgs e, IInputElement element)
        {
            ScrolledPosition = e.GetPosition(element);
        }
    }
}
